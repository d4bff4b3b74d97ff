using System;
namespace C1.WPF.Input
{
  /// <summary>
  /// Provides data for <see cref="C1EditableDropDownContentControl.PrepareDropDown"/> event.
  /// </summary>
  public class PrepareDropDownEventArgs : EventArgs
  {
      /// <summary>
      /// Gets or sets suggested width of drop down. It is set to difference of width of <see cref="C1EditableDropDownContentControl"/> and width of drop down button.
      /// </summary>
      /// <value>
      /// The width of the drop down.
      /// </value>
      public double DropDownWidth { get; set; }
      /// <summary>
      /// Gets or sets suggested height of drop down.
      /// </summary>
      /// <value>
      /// The height of the drop down.
      /// </value>
      public double DropDownHeight { get; set; }
  }
}
