/*
 * Shared brush instances for error and object-detection states, so every user of a field gets the
 * same object.
 */
using System.Windows.Media;

namespace MicroStudio.WindowSettings
{
    static class MicroStudioBrushes
    {
        public static Brush errorBrush = new SolidColorBrush(Colors.Red);
        public static Brush noErrorBrush = new SolidColorBrush(Colors.White);
        public static Brush objectDetected = new SolidColorBrush(Colors.White);
        public static Brush objectNotDetected = new SolidColorBrush(Colors.Gray);
    }
}
