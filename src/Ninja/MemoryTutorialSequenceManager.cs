/*
 * Tutorial sequence manager that also holds the memory tutorial enemy; all sequencing comes from
 * TutorialSequenceManager.
 */
using UnityEngine;

namespace Ninja{
    public class MemoryTutorialSequenceManager : TutorialSequenceManager {
        public MemoryTutorialEnemy memoryEnemy;
    }
}
