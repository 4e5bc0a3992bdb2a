/*
 * Plays a "lose" animation on one health icon per point of health lost, driven by the player's
 * onHealthChanged event. Start finds the object tagged "Player" if none is assigned, subscribes,
 * and takes the icon count as the starting health. OnEnable and OnDisable add and remove the
 * handler. Changes are ignored outside the Playing state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Ninja{
    public class HealthBarManager : MonoBehaviour
    {
        public Player player;
        public List<Animator> healthImages;

        /// <summary>
        /// Health last shown by the icons, counted in icons.
        /// </summary>
        int oldHealth;

        void Start()
        {
            if(player == null)
            {
                player = GameObject.FindGameObjectWithTag("Player").GetComponent<Player>();
            }
			if(player != null)
			{
				Subscribe();
			}
            oldHealth = healthImages.Count;
        }

        void Subscribe()
        {
            // Removed first, so enabling before Start does not add the handler twice.
            player.onHealthChanged -= OnHealthChanged;
            player.onHealthChanged += OnHealthChanged;
        }

        void OnEnable()
        {
            if(player != null)
            {
                Subscribe();
            }
        }

        void OnDisable()
        {
            player.onHealthChanged -= OnHealthChanged;
        }

        void OnHealthChanged(int hp, int damage)
        {
            // Outside Playing, oldHealth is left as it was, so the next change during Playing
            // animates from the last value shown.
            if (Game.Instance.State != Game.States.Playing)
            {
                return;
            }
            if(hp == oldHealth)
            {
                return; //no change... means we were already all out of health...
            }
            // Counts down from the old health to just above the new value. For example, oldHealth
            // 5 and hp 3 trigger icons 4 and 3. If hp has risen, the loop does not run and only
            // oldHealth is updated.
            for (int i = oldHealth; i > hp; i--){
                // Stops at zero or above the icon count, so negative hp or health larger than the
                // list never indexes outside healthImages.
                if(i <= 0 || i > healthImages.Count)
                {
                    break; //all done... no more to lose...
                }
                healthImages[i-1].SetTrigger("lose");
            }
            oldHealth = hp;
        }
    }
}
