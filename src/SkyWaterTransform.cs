/// <summary>
/// Value type holding three floats: deltaH, kS and kV, default zero.
/// </summary>
public struct SkyWaterTransform
{
    public float deltaH;
    public float kS;
    public float kV;
}
