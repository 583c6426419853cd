using System;
using TypeDefs.Combat;
using TypeDefs.Combat.Logic;

namespace TypeDefs.Interfaces
{
    /// <summary>
    /// Интерфейс правил боя.
    /// </summary>
    public interface ICombatRules : IDisposable
    {
        /// <summary>
        /// Subscribers to these events forward combat start, turn results and combat end to
        /// clients, so each should be raised once per occurrence.
        /// </summary>
        event CombatEvents.OnCombatStart onCombatStart;
        event CombatEvents.OnTurnResult onTurnResult;
        event CombatEvents.OnCombatEnd onCombatEnd;

        /// <summary>
        /// Свойство, предоставляет интерфей для доступа к обекту ICombat, реализующему основные механики боя.
        /// </summary>
        ICombat Combat { get; }
        /// <summary>
        /// Свойство, предоставляет интерфей для доступа к обекту IRound, реализующему функции раунда.
        /// </summary>
        IRound Round { get; }
        /// <summary>
        /// Запускает начало боя.
        /// </summary>
        void StartCombat();
        /// <summary>
        /// Иницилизирует просчет боя.
        /// </summary>
        void Init();
        /// <summary>
        /// Вызывается в результате выбора игроком действия.
        /// </summary>
        /// <param name="turn">результат хода игрока</param>
        /// <param name="peerID">идентификатор игрока.</param>
        void Turn(PlayerTurn turn, System.Guid peerID);
        /// <summary>
        /// Запускает выбор оппонента в результате использования игроком оглушающей атаки
        /// </summary>
        /// <param name="info">информация о выборе оппонента</param>
        void SelectOpponent(SelectOpponentInfo info);
        /// <summary>
        /// Добавляет персонажа в состав противоборствующей команды.
        /// </summary>
        /// <param name="cc">объект персонажа, который необходимо добавить в бой</param>
        /// <returns>увеличилась ли команда</returns>
        bool AddCharacter(CombatCharacter cc);
        /// <summary>
        /// Удаляет персонажа из состава противоборствующей команды.
        /// </summary>
        /// <param name="ccID">идентификатор удаляемого персонажа</param>
        void RemoveCharacter(int ccID);
        /// <summary>
        /// Вызывается в результате смерти одного из нападающих. 
        /// </summary>
        void OnOffenderDeath();
        /// <summary>
        /// Просчитывает окончание боя, в зависимости от количества павших бойцов в командах
        /// </summary>
        /// <returns> окончен ли бой </returns>
        bool CheckCombatEnd();
    }
}
