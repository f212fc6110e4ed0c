/*
 * Persisted social settings. SocialManager reads only triedToAutoLogin.
 */
using UnityEngine;
using VelteVio.Persistence;

namespace Klondike.Social
{
  public class SocialPrefs : PlayerPrefsObject<SocialPrefs>
  {
    public long classicScore;
    public long vegasScore;
    public bool triedToAutoLogin;
  }
}
