/// <summary>
/// The eight clinic tools. The top panel holds Spray, Cotton, IceBag and Perspective; the bottom
/// panel holds Injector, Pill, Thermometer and Stethoscope.
/// </summary>
public enum GameClinicItemId
{
    Spray,
    Cotton,
    IceBag,
    Perspective,
    Injector,
    Pill,
    Thermometer,
    Stethoscope
}
