// Stand-in for ZdfFlatUI's flat controls (ZdfFlatUI is not served): plain WPF controls.
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZdfFlatUI
{
    /// <summary>Flat button (WPF button look).</summary>
    public class FlatButton : Button
    {
    }

    /// <summary>Flat check box.</summary>
    public class FlatCheckBox : CheckBox
    {
    }

    /// <summary>Flat radio button (sic). Without a GroupName, buttons sharing a parent form a group.</summary>
    public class FlatRadionButton : RadioButton
    {
    }

    /// <summary>Flat toggle button (switch).</summary>
    public class FlatToggleButton : ToggleButton
    {
    }

    /// <summary>Combo box.</summary>
    public class ZComboBox : ComboBox
    {
    }

    /// <summary>Tab control.</summary>
    public class ZTabControl : TabControl
    {
    }

    /// <summary>Scroll viewer.</summary>
    public class ZScrollViewer : ScrollViewer
    {
    }

    /// <summary>Button with a path icon; the icon is not drawn (WPF button look).</summary>
    public class PathTextButton : Button
    {
    }
}
