/*
 * Animates an integer Text counter toward queued target values, one target at a time, each over
 * _deltaTime seconds. Init must run first, because it creates the queue that UpdateValue adds to.
 * UpdateValue either queues a target and starts the coroutine if it isn't running, or jumps
 * straight to the value. OnEnable resumes the animation when targets are still waiting after a
 * disable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class TextChangeValue : MonoBehaviour
    {
        private Text _textComp;
        private Queue<int> _values;
        private bool _coroutineIsRunning;

        private float _currentValue;
        /// <summary>
        /// Seconds spent moving to each queued target.
        /// </summary>
        private float _deltaTime = 1;

        private void OnEnable()
        {
            if (!_coroutineIsRunning && _values != null && _values.Count > 0) StartCoroutine(UpdateValueCoroutine());
        }

        private void OnDisable()
        {
            // Unity stops coroutines when the object is disabled, so the running flag is cleared here.
            _coroutineIsRunning = false;
        }

        private void OnDestroy()
        {
            // Clearing the queue and text here leaves later calls with nothing to animate or write
            // to.
            if(_values != null)
            {
                _values.Clear();
                _values = null;
                _textComp = null;
            }
        }

        public void Init(Text textComp, int val, float deltaTime = 1)
        {
            _textComp = textComp;
            _values = new Queue<int>();
            _currentValue = val;
            _deltaTime = deltaTime;
            SetValue();
        }

        public void UpdateValue(int val, bool immediate = false)
        {
            if (!immediate)
            {
                _values.Enqueue(val);
                if (!_coroutineIsRunning) StartCoroutine(UpdateValueCoroutine());
            }
            else
            {
                _currentValue = val;
                SetValue();
            }
        }

        private IEnumerator UpdateValueCoroutine()
        {
            _coroutineIsRunning = true;

            while (_values.Count > 0)
            {
                int newValue = _values.Dequeue();
                float diff = newValue - _currentValue;
                // The step is fixed per target from the first frame's time: going from 100 to 150
                // over 1 s at 0.02 s frames gives 1 per frame, or 50 frames.
                float step = (diff / _deltaTime * Time.deltaTime);
                bool increse = step > 0 ? true : false;

                if (increse)
                {
                    while (_currentValue < newValue)
                    {
                        _currentValue += step;
                        SetValue();
                        yield return null;
                    }
                }
                else
                {
                    // With no change the step is 0 and this loop is skipped, so equal targets
                    // don't stall.
                    while (_currentValue > newValue)
                    {
                        _currentValue += step;
                        SetValue();
                        yield return null;
                    }
                }

                // The last step can pass the target, so the value is snapped to it exactly.
                _currentValue = newValue;
                SetValue();
                yield return null;
            }

            _coroutineIsRunning = false;
        }

        private void SetValue()
        {
            if (_textComp != null)
            {
                // The shown number is truncated, so 149.6 shows as 149.
                _textComp.text = ((int)_currentValue).ToString();
            }
        }
    }
}
