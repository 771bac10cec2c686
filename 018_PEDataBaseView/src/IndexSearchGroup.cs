/*
 * One entry in the index window's group filter: it shows a code with an optional name, keeps a
 * selected flag that starts true, and builds the key that ShowSearch compares against a caller's
 * set of unselected groups.
 */
using PECore;
using System.Windows.Input;

namespace PEDataBaseView;

public class IndexSearchGroup : ViewModelBase
{
    private bool _isSelected = true;

    public bool IsCheckable { get; set; }
    public bool IsSeparator { get; set; }
    public ICommand Command { get; set; }
    public object CommandParameter { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public string Title
    {
        get
        {
            // Code "12" with Name "Earth" gives "12 - Earth"; a null, empty or identical name
            // gives the code alone.
            if (Code != Name && !string.IsNullOrEmpty(Name))
            {
                return Code + " - " + Name;
            }
            return Code;
        }
    }

    public bool IsSelected
    {
        get
        {
            return _isSelected;
        }
        set
        {
            SetProperty(ref _isSelected, value, null, "IsSelected");
        }
    }

    public string Key
    {
        get
        {
            return MakeKey(Code, Name);
        }
    }

    public IndexSearchGroup()
    {
        IsCheckable = true;
    }

    public static string MakeKey(string code, string name)
    {
        // Nulls become empty strings, so (null, "A") and ("", "A") share a key, while the newline
        // keeps ("1", "23") and ("12", "3") apart unless a code itself contains a newline.
        return (code ?? string.Empty) + "\n" + (name ?? string.Empty);
    }
}
