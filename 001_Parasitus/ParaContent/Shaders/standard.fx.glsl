// The engine's effect. Standard: VertexPositionColorTexture, texture * colour. StandardNT: VertexPositionColor, colour.
// Saturate: Standard with adjustable saturation (0 = grey, 1 = unchanged).
@param float4x4 WorldViewProjection
@param float saturation 1

@vertex Vertex
attribute vec4 position;
attribute vec4 color;
attribute vec4 texCoord;
uniform vec4 posFixup;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
void main()
{
    gl_Position = position * WorldViewProjection;
    vFrontColor = color;
    vTexCoord0 = texCoord;
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}

@pixel Textured
uniform sampler2D Texture;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
void main()
{
    gl_FragColor = texture2D(Texture, vTexCoord0.xy) * vFrontColor;
}

@pixel Colour
varying vec4 vFrontColor;
void main()
{
    gl_FragColor = vFrontColor;
}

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

@technique Standard Vertex Textured
@technique StandardNT Vertex Colour
@technique Saturate Vertex Saturate
