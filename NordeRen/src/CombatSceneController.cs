/*
 * Places the combat camera and the character models in the arena. SetUpCameraPosition must run
 * first: it replaces the scene's main camera and reads the combat type. For group and brawl combat
 * it parents the camera under groupView, adds GroupCameraRotation and instantiates an alignment
 * prefab; brawl also builds starting points in a ring. For single combat it subscribes
 * PlayCameraAnimation to turn results, and OnDisable unsubscribes it. SetUpPlayerPosition then
 * moves each model onto the next starting point using shared counters.
 */
using TypeDefs.Combat;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class CombatSceneController : MonoBehaviour
    {
        public Transform positions;
        public Transform singleView;
        public Transform groupView;
        public GroupCameraRotation groupCamRotation;
        public float minDistance = 3.3f;

        /// <summary>
        /// These counters are the next child indices for placement. In group combat, own characters
        /// start at child 0 and enemies at child 3.
        /// </summary>
        private int _myPosCount = 0;
        private int _enemyPosCount = 3;
        private Transform _arrangementType;
        private Transform _startingPoint;
        private GameObject _camera;
        private bool _camIsSet = false;
        private ArenaProperties.CombatType _combatType;
        //Brawl
        private int _brawlEnemiesCount = -1;

        void OnDisable()
        {
            if (AMonoSingleton<CombatController>.Exist)
            {
                AMonoSingleton<CombatController>.Instance.CombatVisuals.onTurnResultEvent -= PlayCameraAnimation;
            }
        }

        /// <summary>
        /// This method sets the player's character in desired place
        /// </summary>
        /// <param name="combatModel">Combat Character's game object</param>
        /// <param name="isMyTeam">Determines if the character is yours or opponent's</param>
        public void SetUpPlayerPosition(GameObject combatModel, bool isMyTeam)
        {
            if (_combatType == ArenaProperties.CombatType.brawl)
            {
                // In brawl every model takes the next point from _myPosCount whichever team it is
                // on. The camera is turned to the local player's index before that index is used.
                if (isMyTeam)
                {
                    RotateCameraForBrawl(_myPosCount);
                }
                _startingPoint = _arrangementType.GetChild(_myPosCount++);
            }
            else if (_combatType == ArenaProperties.CombatType.group)
            {
                // Group combat always uses child 2 of positions, not the alignment prefab instance
                // stored during camera setup.
                _arrangementType = positions.GetChild(2);
                _startingPoint = isMyTeam ? _arrangementType.GetChild(_myPosCount++) : _arrangementType.GetChild(_enemyPosCount++);
            }
            else
            {
                // The child index is the enum's integer value. Inside it, child 0 is for the own
                // team and child 1 for the opponent.
                _arrangementType = positions.GetChild((int)ArenaProperties.CombatType.single);
                _startingPoint = isMyTeam ? _arrangementType.GetChild(0) : _arrangementType.GetChild(1);
            }

            //Set the character in position
            combatModel.transform.position = _startingPoint.position;
            combatModel.transform.rotation = _startingPoint.rotation;
            // Parenting after the world pose is set keeps the pose, and the model then follows any
            // later rotation of positions.
            combatModel.transform.SetParent(_startingPoint);
            
            // _camIsSet becomes true after the first placement. So the flip happens only when the
            // first model placed is an opponent.
            if (!_camIsSet && !isMyTeam)
            {
                SwitchCameraPosition();
            }
            _camIsSet = true;
        }

        /// <summary>
        /// This method sets the camera in desired place
        /// </summary>
        /// <param name="camGo">Camera's game object</param>
        public void SetUpCameraPosition(GameObject camGo)
        {
            //Destroy default camera
            Destroy(GameObject.FindWithTag("MainCamera"));

            _camera = Instantiate(camGo) as GameObject;
            _combatType = AMonoSingleton<NordeRen>.Instance.MM.ArenaProps.combatType;

            //Sets parent for the camera depending on type of the combat
            if (_combatType != ArenaProperties.CombatType.single)
            {
                _camera.transform.SetParent(groupView, false);
                groupCamRotation = groupView.parent.gameObject.AddComponent<GroupCameraRotation>();
                groupCamRotation.Init(_camera);

                //Sets prefab with arrangement relatively to combat type
                GameObject go = AMonoSingleton<VAssets>.Instance.GetCombatUIPrefab("Alignment_" + _combatType.ToString());
                if (go != null)
                {
                    _arrangementType = Instantiate(go, positions, false).transform;
                }

                if (_combatType == ArenaProperties.CombatType.brawl)
                {
                    CreateNewStartingPoints();
                }
            }
            else
            {
                //Set chosen camera
                _camera.transform.SetParent(singleView, false);

                //Set camera animation
                if (AMonoSingleton<CombatController>.Exist)
                {
                    AMonoSingleton<CombatController>.Instance.CombatVisuals.onTurnResultEvent += PlayCameraAnimation;
                }
            }
        }

        /// <summary>
        /// Creates new starting points for all brawl players.
        /// </summary>
        private void CreateNewStartingPoints()
        {
            // The team count is read once and then cached, and -1 marks it as not yet read.
            if (_brawlEnemiesCount == -1)
            {
                _brawlEnemiesCount = AMonoSingleton<NordeRen>.Instance.MM.MatchInfo.teams.Count;
            }

            // With four teams the radius is divided by √2, so the default 3.3 becomes about 2.33.
            if (_brawlEnemiesCount == 4)
            {
                minDistance = minDistance / Mathf.Sqrt(2);
            }

            for (int i = 0; i < _brawlEnemiesCount; i++)
            {
                // Points are spaced evenly around a circle centred on groupView. For example, four
                // teams give angles of 0, 90, 180 and 270 degrees, each placed minDistance away on
                // the XZ plane.
                float angle = i * Mathf.PI * 2f / _brawlEnemiesCount;

                Vector3 pos = new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * minDistance;
                Vector3 position = new Vector3(groupView.transform.position.x + pos.x, 0, groupView.transform.position.z + pos.z);

                GameObject startingPoint = new GameObject("StartingPoint");
                startingPoint.transform.SetParent(_arrangementType, false);
                startingPoint.transform.localPosition = position;
                startingPoint.transform.LookAt(groupView.transform);
                // Only the yaw from LookAt is kept, with pitch set to zero, so each point faces
                // the centre while staying level.
                startingPoint.transform.localEulerAngles = new Vector3(0, startingPoint.transform.localEulerAngles.y, startingPoint.transform.localEulerAngles.z);
            }
        }

        private void PlayCameraAnimation(string result)
        {
            // Every result except "fight" is passed directly as an Animator trigger name. The
            // camera's animator therefore needs a trigger matching each such result string.
            if (result != PlayerTurnResult.ResultType.fight.ToString())//fight means burst attack has been performed
            {

                if (_camera == null || _camera.GetComponent<Animator>() == null)
                {
                    GameLogger.Log("Camera is null", GameLogger.LogLevel.ERROR);
                    return;
                }

                _camera.GetComponent<Animator>().SetTrigger(result);
            }
        }

        /// <summary>
        /// This method rotate camera so that the player stands in the front of the camera
        /// </summary>
        private void SwitchCameraPosition()
        {
            // This turns the whole positions root, with every model already parented under it, by
            // half a turn.
            positions.Rotate(0, 180, 0);
        }

        private void RotateCameraForBrawl(int positionIndex)
        {
            // Setting _camIsSet here stops SetUpPlayerPosition from also flipping positions.
            _camIsSet = true;
            Transform groupCam = groupView.parent;
            // Yaw is -360 / count * index - 140. For example, four teams and index 1 give -90 -
            // 140 = -230 degrees, and index 0 gives -140.
            float newSignleFloat = -360f / _brawlEnemiesCount * positionIndex - 140;
            groupCam.localEulerAngles = new Vector3(groupCam.localEulerAngles.x, newSignleFloat, groupCam.localEulerAngles.z);
        }
    }
}
