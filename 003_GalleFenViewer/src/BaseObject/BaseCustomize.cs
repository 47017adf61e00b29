/*
 * Adds nothing to BaseDraw; only this assembly can construct it.
 */
namespace MiveVo.BaseObject
{
    public class BaseCustomize : BaseDraw
    {
        internal BaseCustomize()
        {

        }
    }
}
