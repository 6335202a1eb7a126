// Stand-in for Unity's Boo runtime (Boo.Lang), which can't be had here: CarControleScript imports the namespace and uses none of it.
namespace Boo.Lang
{
}
