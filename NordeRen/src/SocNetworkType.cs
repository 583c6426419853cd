/*
 * Enumerates social network kinds, with NONE meaning no network.
 */
namespace NordeRen
{
  public enum SocNetworkType
  {
    OK, FB, NONE
  }
}
