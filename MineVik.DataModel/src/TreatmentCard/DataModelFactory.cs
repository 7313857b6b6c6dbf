/*
 * Creates a new instance of a treatment card model class on each call, returning most of them
 * typed as their Core interfaces. TreatmentCardColor pairs an entry type with an integer color.
 */
using MineVik.DataModel.Core.TreatmentCard;

namespace MineVik.DataModel.TreatmentCard
{
  /// <summary>
  /// This class allows consumers to get instances of the services objects
  /// </summary>
  public class DataModelFactory
  {
    public static ITreatmentCardFieldLookupItems GetTreatmentCardFieldLookupItems()
    {
      return new TreatmentCardFieldLookupItems();
    }

    public static ITreatmentCardFieldLookupItem GetTreatmentCardFieldLookupItem()
    {
      return new TreatmentCardFieldLookupItem();
    }

    public static ITreatmentCardEntryField GetTreatmentCardEntryField()
    {
      return new TreatmentCardEntryField();
    }

    public static ITreatmentCardEntry GetTreatmentCardEntry()
    {
      return new TreatmentCardEntry();
    }

    public static ITreatmentCardField GetTreatmentCardField()
    {
      return new TreatmentCardField();
    }

    public static ITreatmentCardLayout GetTreatmentCardLayout()
    {
      return new TreatmentCardLayout();
    }

    /// <summary>
    /// Unlike the other factory methods, this returns the concrete ToothChartView type, not an
    /// interface.
    /// </summary>
    public static ToothChartView GetToothChartView()
    {
      return new ToothChartView();
    }
  }

  public class TreatmentCardColor
  {
    public enumTxCardEntryType EntryType
    {
      get;
      set;
    }

    public int Color { 
        get; 
        set; 
    }
  }
}
