// Motion blur (SpriteBatch pixel shader): mixes in a copy shifted sideways by motionBlurFactor.
@param float motionBlurFactor 0

@pixel MotionBlur
uniform sampler2D Texture;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
void main()
{
    vec2 uv = vTexCoord0.xy;
    vec4 c = mix(texture2D(Texture, uv), texture2D(Texture, uv - vec2(motionBlurFactor * 0.02, 0.0)), 0.5);
    gl_FragColor = c * vFrontColor;
}

@technique MotionBlur - MotionBlur
