// Stand-in for Cinch (WPF MVVM framework): IWorkSpaceAware, a marker for views that know their
// workspace. DRADANIX.Common uses none of its members.
namespace Cinch
{
    public interface IWorkSpaceAware
    {
    }
}
