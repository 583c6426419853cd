using System;
using TypeDefs.Combat;
using TypeDefs.Character.Specials;

namespace TypeDefs.Interfaces
{
    public interface ICombat
    {
        /// <summary>
        /// Общая информация о текущем бое.
        /// </summary>
        CombatStateInfo Info { get; }
        /// <summary>
        /// Предоставляет интерфейс для доступа к экземпляру ICombatRules
        /// </summary>
        ICombatRules Rules { get; }
        /// <summary>
        /// Предоставляет интерфейс для доступа к экземпляру эффектов.
        /// </summary>
        IEffectsCTR EffectCTR { get; }
        /// <summary>
        /// Свойства арены боя.
        /// </summary>
        ArenaProperties Props { get; }
        /// <summary>
        /// Вызывается в результате окончаниия хода игрока.
        /// </summary>
        void EndTurn(PlayerTurn turn, System.Guid peerID);
                /// <summary>
        /// Запускает использование СМ игроком.
        /// </summary>
        /// <param name="useMove">информация об использовании СМ.</param>
        /// <param name="peerID">идентификатор игрока использующего СМ.</param>
        void UseSM(UseMove useMove, System.Guid peerID);
        /// <summary>
        /// Запускает использование консумаблов игроком.
        /// </summary>
        /// <param name="useMove">информация об использовании консумабла.</param>
        /// <param name="peerID">идентификатор игрока использующего консумабл.</param>
        void UseConsum(UseMove useMove, System.Guid peerID);

        /// <summary>
        /// Takes a combat character ID rather than the peer Guid that the turn methods use, so
        /// callers must map the peer to its character first.
        /// </summary>
        void OnDisconnect(int ccID);
    }
}
