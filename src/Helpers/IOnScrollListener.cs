/*
 * Contract for loading further items asynchronously, returning a Task the caller can await.
 */
using System.Threading.Tasks;

namespace Logistik.Helpers
{
    public interface IOnScrollListener
    {
        Task LoadMoreItems();
    }
}
