/*
 * ContainsData reports whether GetData has an item to return.
 */
namespace BNFUP.Interfaces
{
    public interface IRuleItemClipboard
    {
        bool ContainsData { get; }

        void SetData(IRuleItem data);

        IRuleItem GetData();
    }
}
