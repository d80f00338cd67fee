/*
 * An item that has a rank, which the sorted-set caches use as its score.
 */
namespace WelbeRex.Core.Infrastructure.Domain.ICommon
{
    public interface ISortable
    {
        double Rank { get; }
    }
}
