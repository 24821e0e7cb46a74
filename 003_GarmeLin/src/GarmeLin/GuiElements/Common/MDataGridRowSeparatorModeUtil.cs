/*
 * Maps each MDataGridRowSeparatorMode value to display parameters whose text comes from a resource
 * key. The mapping is exposed as one shared read-only dictionary, built once when the type
 * initializes.
 */
using GarmeLin.Utils;

namespace GarmeLin.GuiElements.Common
{
  public static class MDataGridRowSeparatorModeUtil
  {
    /// <summary>
    /// A new separator mode needs its own entry and resource text here to appear in this
    /// dictionary.
    /// </summary>
    public static readonly EnumValueToDisplayParamsDictionary MDataGridRowSeparatorModeUtilDisplayParams =
      new EnumValueToDisplayParamsDictionary.Builder()
      {
            { MDataGridRowSeparatorMode.None, EnumDisplayParams.FromResourceText("MDataGridRowSeparatorModeNone")},
            { MDataGridRowSeparatorMode.SeparatorRow, EnumDisplayParams.FromResourceText("MDataGridRowSeparatorModeSeparatorRow")},
            { MDataGridRowSeparatorMode.SeparatorColumn, EnumDisplayParams.FromResourceText("MDataGridRowSeparatorModeSeparatorColumn") },
            { MDataGridRowSeparatorMode.SeparatorGrid, EnumDisplayParams.FromResourceText("MDataGridRowSeparatorModeSeparatorGrid") },
      }.ToReadOnly();
  }
}
