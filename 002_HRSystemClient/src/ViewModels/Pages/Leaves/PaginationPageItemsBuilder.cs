using System.Collections.ObjectModel;

namespace HRSystem.Client.ViewModels.Pages.Leaves;

/// <summary>Fills a pager with up to three page numbers around the current one and a gap item when more follow.</summary>
public static class PaginationPageItemsBuilder
{
    public static void Rebuild(ObservableCollection<PageItem> items, int currentPage, int totalPages)
    {
        items.Clear();
        var start = Math.Max(1, currentPage - 1);
        var end = Math.Min(totalPages, start + 2);
        for (var i = start; i <= end; i++)
            items.Add(new PageItem(i, i == currentPage));
        if (totalPages > end)
            items.Add(new PageItem(null, false));
    }
}
