// Saturation (SpriteBatch pixel shader): 0 = grey, 1 = unchanged.
@param float saturation 1

@pixel Saturate
uniform sampler2D Texture;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
void main()
{
    vec4 c = texture2D(Texture, vTexCoord0.xy) * vFrontColor;
    float grey = dot(c.rgb, vec3(0.3, 0.59, 0.11));
    gl_FragColor = vec4(mix(vec3(grey), c.rgb, saturation), c.a);
}

@technique Saturate - Saturate
