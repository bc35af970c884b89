/*
 * Two contracts: IAcceptable offers Accept, and ICancallable extends it with Cancel.
 */
namespace SYDENOR.Common
{
    public interface ICancallable : IAcceptable
    {
        void Cancel();
    }

    public interface IAcceptable
    {
        void Accept();
    }
}
