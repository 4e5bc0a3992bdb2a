/*
 * Steps through a list of tutorial objects with one active at a time, using nextObjectIndex as the
 * cursor. BeginSequence puts Game into the Tutorial state with the configured mode and brawl mode,
 * activates this object and activates the first entry. NextSequence deactivates the current entry
 * and activates the next one. HideSequence deactivates this manager and the current entry. Only
 * BeginSequence resets the cursor.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ninja
{
    public class TutorialSequenceManager : MonoBehaviour
    {
        /// <summary>
        /// Can move past the end of the list; from then on NextSequence keeps incrementing and
        /// activates nothing.
        /// </summary>
        int nextObjectIndex;
        public List<GameObject> sequenceObjects;
        public Enemy currentEnemy;
        public Game.Modes tutorialMode;
        public Game.BrawlModes brawlMode;

        void Test()
        {
            currentEnemy.Attack();
        }

        public void BeginSequence()
        {
            Game.Instance.State = Game.States.Tutorial;
            Game.Instance.Mode = tutorialMode;
            Game.Instance.BrawlMode = brawlMode;
            gameObject.SetActive(true);
            // Game state, mode and this object's activation are set before the empty-list check,
            // so they change even when there is no sequence.
            nextObjectIndex = 0;
            if (sequenceObjects == null || sequenceObjects.Count < 1)
            {
                Debug.LogError("TutorialSequenceManager cannot BeginSequence() because no sequence!");
                return;
            }
            sequenceObjects[nextObjectIndex].SetActive(true);
        }

        public void NextSequence()
        {
            if (sequenceObjects == null || sequenceObjects.Count < 1)
            {
                Debug.LogError("TutorialSequenceManager cannot run NextSequence() because no sequence!");
                return;
            }

            // Bounds and null checks let the cursor step over null entries and past the end
            // without throwing. For example, with 3 objects the third NextSequence deactivates
            // entry 2, moves to 3 and activates nothing.
            if (sequenceObjects.Count > nextObjectIndex && sequenceObjects[nextObjectIndex] != null)
            {
                sequenceObjects[nextObjectIndex].SetActive(false);
            }

            nextObjectIndex++;

            if (sequenceObjects.Count > nextObjectIndex && sequenceObjects[nextObjectIndex] != null)
            {
                sequenceObjects[nextObjectIndex].SetActive(true);
            }
        }

        public void HideSequence()
        {
            Debug.Log("HideSequence()");
            gameObject.SetActive(false);
            if (sequenceObjects != null && sequenceObjects.Count > nextObjectIndex && sequenceObjects[nextObjectIndex] != null)
            {
                sequenceObjects[nextObjectIndex].SetActive(false);
            }
        }
    }
}
