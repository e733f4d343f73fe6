// Bloom bright pass (SpriteBatch pixel shader): keeps what is brighter than bloomThreshold, scaled by bloomBrightness.
@param float bloomThreshold 0.25
@param float bloomBrightness 1

@pixel Square
uniform sampler2D Texture;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
void main()
{
    vec4 c = texture2D(Texture, vTexCoord0.xy);
    gl_FragColor = clamp((c - bloomThreshold) / max(1.0 - bloomThreshold, 0.001), 0.0, 1.0) * bloomBrightness * vFrontColor;
}

@technique Square - Square
