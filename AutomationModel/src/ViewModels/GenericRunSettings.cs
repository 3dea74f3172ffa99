using System.Windows;

namespace AutomationModel.ViewModels
{
  /// <summary>
  /// Static class GenericRunSettings
  /// </summary>
  public static class GenericRunSettings
  {
    #region publicProperties
    /// <summary>
    /// Gets or sets the current parent window
    /// </summary>
    public static Window ParentWindow { get; set; }

    /// <summary>
    /// Gets or sets the current application window
    /// </summary>
    public static Window MainWindow { get; set; }
    #endregion

  }
}
