// Wave (SpriteBatch pixel shader): draws the scene unchanged.
@pixel Wave
uniform sampler2D Texture;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
void main()
{
    gl_FragColor = texture2D(Texture, vTexCoord0.xy) * vFrontColor;
}

@technique Wave - Wave
