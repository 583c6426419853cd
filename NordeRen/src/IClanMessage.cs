/*
 * Declares an internal interface whose implementers refresh their view from a ClanMsgA.
 */
namespace NordeRen
{
  using TypeDefs.Clans.Chat;

  internal interface IClanMessage
  {
    void UpdateView(ClanMsgA clanMsgA);
  }
}
