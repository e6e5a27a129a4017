// Stand-in for Risk of Options' option configs (RiskOfOptions.OptionConfigs): the limits of slider controls.
namespace RiskOfOptions.OptionConfigs;

public class StepSliderConfig
{
    public float min;
    public float max = 100f;
    public float increment = 1f;
    public string FormatString = "{0}";
}

public class IntSliderConfig
{
    public int min;
    public int max = 100;
}
