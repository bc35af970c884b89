/*
 * Declares an empty abstract base class whose constructor is reachable only from derived classes.
 */
namespace SYDENOR.Common
{
    public abstract class CommandBase
    {
        protected CommandBase()
        {
        }
    }
}
