/*
 * Carries one storage location's id, name, type text and raw definition bytes.
 */
using Pam.Config;

namespace HybridStore.API.Config
{
  public class HybridStoreLocation
  {
    public int LocationId   { get; set; }
    public string Name      { get; set; }
    public string LocationType   { get; set; }
    public byte[] LocationDef    { get; set; }
  }
}
