// Scanlines (SpriteBatch pixel shader): darkens every other screen row.
@pixel Scanlines
uniform sampler2D Texture;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
void main()
{
    float line = mod(floor(gl_FragCoord.y), 2.0) < 1.0 ? 0.8 : 1.0;
    gl_FragColor = texture2D(Texture, vTexCoord0.xy) * vFrontColor * vec4(line, line, line, 1.0);
}

@technique Scanlines - Scanlines
