// BatchAnimationJob imports this namespace and uses nothing from it.
namespace BadWordFilter
{
}
