/*
 * Enumerates the supported printer families and the two paper kinds.
 */
namespace erp.print
{
    public enum PrintType { jiabo, zicox, tsc }

    public enum PaperType { LabelPaper, RollPaper }
}
