/*
 * Enumerates three turn indication states: choose, attack and wait.
 */
namespace NordeRen
{
  public enum TurnIndicationState
  {
    CHOOSE,
    ATTACK,
    WAIT
  }
}
