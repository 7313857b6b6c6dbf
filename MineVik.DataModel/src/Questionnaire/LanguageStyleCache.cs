/*
 * Keeps a process-wide list of LanguageStyle objects in a static field. The singleton from
 * GetInstance holds no state of its own, so all reads and writes go through the static methods.
 */
namespace MineVik.DataModel.Questionnaire
{
  public class LanguageStyleCache
  {      
    static System.Collections.Generic.List<LanguageStyle> _Styles = new System.Collections.Generic.List<LanguageStyle>();
    static LanguageStyleCache _Instance = null;
    private LanguageStyleCache()
    {
    }
    public static LanguageStyleCache GetInstance()
    {
      try
      {
        if (_Instance == null) _Instance = new LanguageStyleCache();
      }
      catch (System.Exception err)
      {
        MineVik.Utility.ExceptionHandler.HandleException(err, true);
      }
      return _Instance;
    } 

    public static System.Collections.Generic.List<LanguageStyle> GetLanguageStyles()
    {
      return _Styles;
    }

    /// <summary>
    /// Appends to what the list already holds, so loading again without calling RefreshCache first
    /// leaves the earlier entries in place.
    /// </summary>
    public static void SetLanguageStyles(System.Collections.Generic.List<LanguageStyle> list)
    {
      _Styles.AddRange(list);
    }

    public static void RefreshCache()
    {
      _Styles.Clear();
    }  
  } 
}
