// 色変更: 色相を hue 回転(1 で一周)、彩度に saturation、明度に value を足す
float hue;
float saturation;
float value;
sampler2D tex0 : register(s0);

float3 toHSV(float3 c)
{
	float4 k = float4(0.0, -1.0 / 3.0, 2.0 / 3.0, -1.0);
	float4 p = lerp(float4(c.bg, k.wz), float4(c.gb, k.xy), step(c.b, c.g));
	float4 q = lerp(float4(p.xyw, c.r), float4(c.r, p.yzx), step(p.x, c.r));
	float d = q.x - min(q.w, q.y);
	return float3(abs(q.z + (q.w - q.y) / (6.0 * d + 1e-10)), d / (q.x + 1e-10), q.x);
}

float3 toRGB(float3 c)
{
	float3 p = abs(frac(c.xxx + float3(1.0, 2.0 / 3.0, 1.0 / 3.0)) * 6.0 - 3.0);
	return c.z * lerp(float3(1.0, 1.0, 1.0), saturate(p - 1.0), c.y);
}

float4 PS(float2 uv : TEXCOORD0) : COLOR0
{
	float4 c = tex2D(tex0, uv);
	float3 hsv = toHSV(c.rgb);
	hsv = float3(frac(hsv.x + hue), saturate(hsv.y + saturation), saturate(hsv.z + value));
	c.rgb = toRGB(hsv);
	return c;
}

technique ColorChange
{
	pass P0 { PixelShader = compile ps_2_0 PS(); }
}
