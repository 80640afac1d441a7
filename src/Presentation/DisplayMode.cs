/*
 * Form modes; Edit is zero, so it is the default value.
 */
namespace Extreme.SPFramework.Presentation
{
    public enum DisplayMode
    {
        Edit = 0,
        New,
        View
    }
}
