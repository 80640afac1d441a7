/*
 * Presentation model exposing a read-only flag and a settable display mode.
 */
namespace Extreme.SPFramework.Presentation
{
    public interface IPresentationModel
    {
        bool IsReadOnly { get; }

        DisplayMode DisplayMode { get; set; }
    }
}
