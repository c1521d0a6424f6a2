// Standard model effect in its plainest form: the diffuse texture, placed by the world and
// view-projection matrices.
float4x4 world;
float4x4 viewProj;
texture diffuseTexture;

sampler diffuseSampler = sampler_state
{
    Texture = <diffuseTexture>;
};

struct VertexOutput
{
    float4 pos : POSITION;
    float2 texCoord : TEXCOORD0;
};

VertexOutput VS(float4 pos : POSITION, float2 texCoord : TEXCOORD0)
{
    VertexOutput output;
    output.pos = mul(mul(pos, world), viewProj);
    output.texCoord = texCoord;
    return output;
}

float4 PS(float2 texCoord : TEXCOORD0) : COLOR
{
    return tex2D(diffuseSampler, texCoord);
}

technique Diffuse
{
    pass P0
    {
        VertexShader = compile vs_1_1 VS();
        PixelShader = compile ps_1_1 PS();
    }
}
