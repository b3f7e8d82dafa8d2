// Stand-in for MahApps.Metro.IconPacks, which the NuGet registry here does not serve: the kind enum
// that the view models cast numbers into, and an icon control with a bindable Kind that draws
// nothing.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.IconPacks
{
    public enum PackIconOcticonsKind
    {
    }

    public class PackIconOcticons : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconOcticonsKind), typeof(PackIconOcticons));

        public PackIconOcticonsKind Kind
        {
            get => (PackIconOcticonsKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }
    }
}
