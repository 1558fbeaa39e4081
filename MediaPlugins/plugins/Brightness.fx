// 明るさ調整: bias 倍の明るさ(1 で元のまま)、contrast で 0.5 を中心にコントラストを上げ下げ(0 で元のまま)
float contrast;
float bias;
sampler2D tex0 : register(s0);

float4 PS(float2 uv : TEXCOORD0) : COLOR0
{
	float4 c = tex2D(tex0, uv);
	c.rgb = saturate((c.rgb * bias - 0.5) * (1.0 + 2.0 * contrast) + 0.5);
	return c;
}

technique Brightness
{
	pass P0 { PixelShader = compile ps_2_0 PS(); }
}
