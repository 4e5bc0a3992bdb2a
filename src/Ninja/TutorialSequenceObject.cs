using System.Collections.Generic;
using UnityEngine;

namespace Ninja
{
    /// <summary>
    /// One tutorial step. Its setup runs in Start, so it applies only on the first activation of
    /// this object.
    /// </summary>
    public class TutorialSequenceObject : MonoBehaviour
    {
        public TutorialSequenceManager sequenceManager;

        [Header("Activations")]
        public List<GameObject> activations;
        public EnemySpawner enemySpawner;
        public PlayerInput.InputDirection allowInput;

        [Header("Next Sequence Trigger")]
        public bool onCurrentEnemyArrived;
        public bool onPlayerFinishedAttack;

        public NBackProtocol.StimulusIntent memoryAttack;

        void OnEnable()
        {
        }
        // Use this for initialization
        void Start()
        {
            //allow player input
            PlayerInput playerInput = Game.Instance.player.input;
            // InputDirection.None leaves the previous input allowance in place rather than
            // clearing it.
            if (playerInput != null && allowInput != PlayerInput.InputDirection.None)
            {
                playerInput.allowInput = allowInput;
            }
            //make enemies appear
            foreach (GameObject activation in activations)
            {
                activation.SetActive(true);
            }
            //spawn enemy?
            if (enemySpawner != null)
            {
                // The spawned enemy must carry TutorialEnemy. It becomes current for this step and
                // later ones.
                sequenceManager.currentEnemy = enemySpawner.SpawnEnemy().GetComponent<TutorialEnemy>();
            }
            //set queued attack (if memory tutorial?)
            if (memoryAttack != NBackProtocol.StimulusIntent.Null)
            {
                // A memory attack needs the current enemy to be a MemoryTutorialEnemy, spawned by
                // this step or an earlier one.
                MemoryTutorialEnemy memEnemy = sequenceManager.currentEnemy as MemoryTutorialEnemy;
                memEnemy.queuedAttack = memoryAttack;
            }

            //subscribe to trigger events
            if (onCurrentEnemyArrived)
            {
                // Both handlers unsubscribe after firing once, so each trigger advances the
                // sequence only once.
                sequenceManager.currentEnemy.onArrived += OnCurrentEnemyArrived;
            }
            if (onPlayerFinishedAttack)
            {
                Game.Instance.player.onAttackFinished += OnPlayerFinishedAttack;
            }
        }

        //When the current enemy arrives, unsubscribe and move on to the next sequence object
        void OnCurrentEnemyArrived()
        {
            Debug.Log("Firing OneTimeTrigger() from registered event!\n");
            sequenceManager.currentEnemy.onArrived -= OnCurrentEnemyArrived;
            sequenceManager.NextSequence();
        }

        //When the player finishes an attack, unsubscribe and move on to the next sequence object
        void OnPlayerFinishedAttack()
        {
            Debug.Log("OnPlayerFinishedAttack received!\n");
            Game.Instance.player.onAttackFinished -= OnPlayerFinishedAttack;
            sequenceManager.NextSequence();
        }

    }
}
