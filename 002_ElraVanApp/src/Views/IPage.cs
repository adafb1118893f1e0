namespace ElraVan.App.Views;

/// <summary>صفحة تطلب تحديث بياناتها عند إظهارها.</summary>
public interface IPage { void OnShown(); }
