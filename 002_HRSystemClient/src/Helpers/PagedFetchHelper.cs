using HRSystem.Application.Common;

namespace HRSystem.Client.Helpers;

/// <summary>
/// Helper for fetching all items from a paginated API endpoint.
/// Automatically loops through pages until all items are retrieved.
/// </summary>
public static class PagedFetchHelper
{
    /// <summary>Maximum page size allowed by the server.</summary>
    public const int MaxPageSize = 200;

    /// <summary>
    /// Fetches all items from a paginated endpoint by looping through pages.
    /// </summary>
    /// <typeparam name="T">Type of items in the paginated result.</typeparam>
    /// <param name="fetchPage">Function that fetches a single page given (page, pageSize) and returns PagedResult&lt;T&gt;.</param>
    /// <param name="cancellationToken">Token to cancel pending fetch operations.</param>
    /// <returns>List containing all items from all pages.</returns>
    /// <exception cref="OperationCanceledException">When cancellationToken is triggered.</exception>
    public static async Task<List<T>> FetchAllAsync<T>(
        Func<int, int, Task<PagedResult<T>>> fetchPage,
        CancellationToken cancellationToken = default)
    {
        var all = new List<T>();
        int page = 1;
        while (true)
        {
            // Cancellation is checked only between pages, because the token is not passed into
            // fetchPage.
            cancellationToken.ThrowIfCancellationRequested();
            var response = await fetchPage(page, MaxPageSize);
            // A null response or an empty page ends the loop. Items already gathered are returned
            // rather than an error.
            if (response?.Items == null || response.Items.Count == 0) break;
            all.AddRange(response.Items);
            // Stops once TotalCount is reached or a short page arrives, e.g. TotalCount 450
            // fetches 200, 200, then 50 and stops.
            if (all.Count >= response.TotalCount || response.Items.Count < MaxPageSize) break;
            page++;
        }
        return all;
    }
}
