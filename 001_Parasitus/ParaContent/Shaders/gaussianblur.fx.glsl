// Blur (SpriteBatch pixel shader): five taps blurScale texels apart (for a 640x400 target).
@param float blurScale 1

@pixel Blur
uniform sampler2D Texture;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
void main()
{
    vec2 uv = vTexCoord0.xy;
    vec2 d = blurScale / vec2(640.0, 400.0);
    vec4 c = texture2D(Texture, uv) * 0.4;
    c += (texture2D(Texture, uv + vec2(d.x, 0.0)) + texture2D(Texture, uv - vec2(d.x, 0.0))) * 0.15;
    c += (texture2D(Texture, uv + vec2(0.0, d.y)) + texture2D(Texture, uv - vec2(0.0, d.y))) * 0.15;
    gl_FragColor = c * vFrontColor;
}

@technique GaussianBlur - Blur
