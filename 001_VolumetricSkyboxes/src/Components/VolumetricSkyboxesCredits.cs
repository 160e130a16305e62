/*
 * Spawns three plushies and a squeak at the player each time SpawnPlushies is called. On the
 * twelfth call it instead starts a one-time sequence that ends the game. That sequence plays the
 * attached music, spawns random plushies in front of the view every 0.02 s and squeaks every 0.1
 * s. It activates the player's death sequence shortly before the music runs out and quits the
 * application once the music has stopped. After the sequence starts, further calls do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VolumetricSkyboxes.Components
{
    public class VolumetricSkyboxesCredits : MonoBehaviour
    {
        [SerializeField]
        public GameObject melrolioPlushie;
        [SerializeField]
        public GameObject priterixPlushie;
        [SerializeField]
        public GameObject lannetoPlushie;

        [SerializeField]
        public GameObject squeakySound;

        private NewMovement _nm;
        private readonly List<GameObject> _currentPlushies = new ();
        /// <summary>
        /// Counts completed plushie spawns; it reaches the threshold below after eleven of them.
        /// </summary>
        private int _nightmareEventCounter;
        private bool _nightmareEvent;

        private void Awake()
        {
            _nm = NewMovement.Instance;
        }

        public void SpawnPlushies()
        {
            if (_nightmareEvent)
                return;
            
            // Example: the counter reads 0 through 10 on calls one to eleven, each of which
            // spawns. It reads 11 on call twelve, which starts the sequence instead.
            if (_nightmareEventCounter > 10)
            {
                _nightmareEvent = true;
                StartCoroutine(NightmareEvent());
                StartCoroutine(NightmareSqueaking());
                StartCoroutine(DeathScreen());
                StartCoroutine(QuitOnMusicStop());
                return;
            }
            
            // Plushies face backwards (180 degrees about Y). They sit 1.5 units above the player,
            // half a unit along world Z, and spaced one unit apart left to right.
            var rotation = Quaternion.Euler(0, 180, 0);
            Vector3 position = _nm.transform.position;
            Instantiate(squeakySound, position, Quaternion.identity, transform);
            
            _currentPlushies.Add(Instantiate(priterixPlushie, position + new Vector3(-1f, 1.5f, 0.5f), rotation));
            _currentPlushies.Add(Instantiate(melrolioPlushie, position + new Vector3(0f, 1.5f, 0.5f), rotation));
            _currentPlushies.Add(Instantiate(lannetoPlushie, position + new Vector3(1f, 1.5f, 0.5f), rotation));

            _nightmareEventCounter += 1;
        }

        private IEnumerator NightmareEvent()
        {
            GetComponent<AudioSource>().Play();
            
            while (true)
            {
                // Range with integer bounds excludes the upper bound, so each of the three
                // plushies is equally likely.
                GameObject plushie = UnityEngine.Random.Range(0, 3) switch
                {
                    0 => melrolioPlushie,
                    1 => priterixPlushie,
                    _ => lannetoPlushie
                };
                
                // Only the camera rotation is used. Each plushie appears 2 units ahead of the
                // player along the camera's forward direction.
                CameraController.Instance.transform.GetPositionAndRotation(out _, out Quaternion rotation);
                
                Instantiate(
                    plushie,
                    _nm.transform.position + (rotation * Vector3.forward) * 2,
                    Quaternion.Euler(0, 180, 0),
                    transform);

                // WaitForSeconds resumes at most once per frame, so the rate is capped at 50
                // plushies per second or the frame rate, whichever is lower.
                yield return new WaitForSeconds(0.02f);
            }
        }

        private IEnumerator NightmareSqueaking()
        {
            GetComponent<AudioSource>().Play();
            
            while (true)
            {
                Instantiate(
                    squeakySound,
                    _nm.transform.position,
                    Quaternion.Euler(0, 180, 0),
                    transform);

                yield return new WaitForSeconds(0.1f);
            }
        }

        private IEnumerator DeathScreen()
        {
            DeathSequence deathSequence = NewMovement.Instance.deathSequence;
            AudioClip deathSequenceClip = deathSequence.GetComponent<AudioSource>().clip;
            
            AudioSource music = GetComponent<AudioSource>();
            float musicClipLength = music.clip.length;
            
            // The death sequence starts once the remaining music time drops to its clip length
            // minus 0.1 s. Example: 120 s of music with a 5 s death clip triggers at about 115.1
            // s.
            yield return new WaitUntil(() => music.isPlaying && (musicClipLength - music.time) <= deathSequenceClip.length - 0.1f);
            
            deathSequence.gameObject.SetActive(true);
        }

        private IEnumerator QuitOnMusicStop()
        {
            // Quits only when the music is not playing and the window has focus, so an unfocused
            // window keeps the game running.
            yield return new WaitUntil(() => !GetComponent<AudioSource>().isPlaying && Application.isFocused);
            Application.Quit();
        }
    }
}
