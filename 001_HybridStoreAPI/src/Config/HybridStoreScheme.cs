using Pam.Config;

namespace HybridStore.API.Config
{
  /// <summary>
  /// Scheme for index storages usage
  /// It defines which locations will be used; where the data will be stored or read etc.
  /// </summary>
  public class HybridStoreScheme
  {
    public int SchemeId  { get; set; }
    public string Name   { get; set; }
    public int MinRetentionDays { get; set; }

    public Location[] Locations { get; set; }
    public class Location
    {
      public int LocationId { get; set; }
      public int Priority { get; set; }
      public LocationSaveType Type { get; set; }
    }

    public enum LocationSaveType
    {
      /// <summary>
      /// Enqueue is 0, so a Location whose Type is never set means Enqueue.
      /// </summary>
      Enqueue,
      Immediately
    }

    public bool SkipForExistingFile { get; set; }
  }
}
