using System;
using TypeDefs.Character;
using TypeDefs.Character.Specials;
using TypeDefs.Combat;

namespace TypeDefs.Interfaces
{
    /// <summary>
    ///  Интерфейс контроллера эффектов.
    /// </summary>
    public interface IEffectsCTR : IDisposable
    {
        /// <summary>
        /// onUseSM and onUseConsum share one delegate type, so handlers tell them apart only by
        /// which event they were attached to.
        /// </summary>
        event CombatEvents.OnUseSM onUseSM;
        event CombatEvents.OnUseSM onUseConsum;
        event CombatEvents.OnAddEffect onAddEffect;
        event CombatEvents.OnEffectAffect onEffectAffect;
        event CombatEvents.OnRemoveEffect onRemoveEffect;
        /// <summary>
        /// Adding and removing specials also share one delegate type, OnAddSpecials.
        /// </summary>
        event CombatEvents.OnAddSpecials onAddSpecials;
        event CombatEvents.OnAddSpecials onRemoveSpecials;
        event CombatEvents.OnManaChange onManaChange;
        event CombatEvents.OnCCDead onCCDead;

        CombatStateInfo State { get; }

        /// <summary>
        /// Запускает использование игроком СМ
        /// </summary>
        /// <param name="useMove">информация ходе использования</param>
        /// <param name="peerID">идентификатор игрока </param>
        void UseSM(UseMove useMove, System.Guid peerID);
         /// <summary>
        /// Запускает использование игроком консумаблов
        /// </summary>
        /// <param name="useMove">информация ходе использования</param>
        /// <param name="peerID">идентификатор игрока </param>
        void UseConsum(UseMove useMove, System.Guid peerID);

        /// <summary>
        /// Запускает применение эффектов к выбранному персонажу, от имени владельца.
        /// </summary>
        /// <param name="eValues">список значений эффектов</param>
        /// <param name="aim">объект воздействия эффектов</param>
        /// <param name="owner">объект владельца эффектов</param>
        /// <returns>Применен ли эфект.</returns>
        bool ApplyEffect(EVals eValues, CombatCharacter aim, CombatCharacter owner);

        /// <summary>
        /// Called once at the start of combat, before turn processing begins.
        /// </summary>
        void OnCombatStart();
        /// <summary>
        /// Вызывается в результате окончания раунда.
        /// </summary>
        /// <param name="result">результат раунда.</param>
        void OnTurnEnd(TurnResult result);

        /// <summary>
        /// Lets one effect create another; the return value reports whether the spawn took place.
        /// </summary>
        bool EffectSpawnEffect(SpawnEffectInfo spawnEffectInfo);
    }
}
