/*
 * Limits how many small renderers are drawn. Renderers whose bounds diagonal is at most a
 * threshold are appended to one static list in contiguous blocks, each tracked by a token. Each
 * frame, a coroutine on the host disables every listed renderer and re-enables those held in
 * _maxSmallFeatures from the previous pass. It then has SmallFeaturesCullerSettings refresh sort
 * values and refills the store, either on a worker from a snapshot or inline in time slices. The
 * constructor resets the static lists, so it must run before AddRenderers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using UnityEngine;

namespace VALVIDEX.Utility {
    public class SharedSmallFeaturesCuller : IDisposable {
        private readonly ICoroutineRunner CoroutineHost;
        private readonly Coroutine UpdateRoutine;
        /// <summary>
        /// Static so AddRenderers and RemoveRenderers work without an instance; each construction
        /// drops earlier registrations.
        /// </summary>
        private static List<SmallFeatureCollectionToken> _smallFeatureCollectionTokens;
        private static List<SmallFeature> _smallFeatures;
        private int _lastMaxSmallFeatures;
        private StackWithMax _maxSmallFeatures;
        /// <summary>
        /// While set, the coroutine skips whole passes, so the threaded path refreshes at most once
        /// per finished fill.
        /// </summary>
        private bool _isUpdating;

        public static SharedSmallFeaturesCuller Instance { get; private set; }

        public SharedSmallFeaturesCuller(ICoroutineRunner coroutineHost) {
            Instance = this;
            CoroutineHost = coroutineHost;
            _smallFeatures = new List<SmallFeature>(1024);
            _smallFeatureCollectionTokens = new List<SmallFeatureCollectionToken>();
            _lastMaxSmallFeatures = 1024;
            _maxSmallFeatures = new StackWithMax(_lastMaxSmallFeatures);
            UpdateRoutine = CoroutineHost.StartCoroutine(Update());
        }

        /// <summary>
        /// Renderer enabled states stay as last set.
        /// </summary>
        public void Dispose() {
            Instance = null;
            CoroutineHost.StopCoroutine(UpdateRoutine);
        }

        /// <returns> Token required to remove added renderers </returns>
        public static SmallFeatureCollectionToken AddRenderers(Renderer[] renderers, float minSize) {
            var rendererLength = renderers.Length;

            // Grows capacity once for the case where every renderer qualifies.
            if (rendererLength + _smallFeatures.Count > _smallFeatures.Capacity) {
                _smallFeatures.Capacity = rendererLength + _smallFeatures.Count;
            }

            SmallFeatureCollectionToken smallFeatureCollectionToken = null;

            foreach (var renderer in renderers) {
                // Squaring both sides avoids a square root. Example: minSize 0.5 admits size
                // (0.2,0.3,0.1), whose squared length 0.14 is at most 0.25.
                if (renderer.bounds.size.sqrMagnitude <= minSize * minSize) {
                    // The token is created on the first qualifying renderer, so a call with none
                    // returns null. This call appends back to back, so start and count describe
                    // one block.
                    if (smallFeatureCollectionToken == null) {
                        smallFeatureCollectionToken = new SmallFeatureCollectionToken {
                            start = _smallFeatures.Count,
                        };

                        _smallFeatureCollectionTokens.Add(smallFeatureCollectionToken);
                    }

                    smallFeatureCollectionToken.count++;

                    _smallFeatures.Add(new SmallFeature(renderer));
                }
            }

            return smallFeatureCollectionToken;
        }

        /// <summary>
        /// Null or unregistered tokens are ignored, so a second removal does nothing. Later blocks
        /// shift down: with blocks at 0 (3), 3 (2) and 5 (4), removing the second moves the third
        /// to start 3.
        /// </summary>
        public static void RemoveRenderers(SmallFeatureCollectionToken smallFeatureCollectionToken) {
            if (smallFeatureCollectionToken == null) {
                return;
            }

            var tokenIndex = _smallFeatureCollectionTokens.IndexOf(smallFeatureCollectionToken);

            if (tokenIndex == -1) {
                return;
            }

            _smallFeatureCollectionTokens.RemoveAt(tokenIndex);
            _smallFeatures.RemoveRange(smallFeatureCollectionToken.start, smallFeatureCollectionToken.count);

            foreach (var collectionToken in _smallFeatureCollectionTokens) {
                if (collectionToken.start > smallFeatureCollectionToken.start) {
                    collectionToken.start -= smallFeatureCollectionToken.count;
                }
            }
        }

        private IEnumerator Update() {
            while (CoroutineHost != null) {
                if (_isUpdating == false) {
                    // Update render without updating the culling result, which
                    // would cause a two frame lag in model culling.
                    
                    var smallFeatureCount = _smallFeatures.Count;
                    
                    // Renderers are left untouched until a pass has filled the store.
                    if (_maxSmallFeatures.Count > 0) {
                        for (int i = 0; i < smallFeatureCount; i++) {
                            // The implicit bool check skips renderers destroyed while still
                            // listed.
                            if (_smallFeatures[i].renderer) {
                                _smallFeatures[i].renderer.enabled = false;
                            }
                        }
                        
                        var prevStack = _maxSmallFeatures.mainStack;
                        smallFeatureCount = _maxSmallFeatures.Count;
                        for (int i = 0; i < smallFeatureCount; i++) {
                            if (prevStack[i].renderer) {
                                prevStack[i].renderer.enabled = true;
                            }
                        }
                    }

                    // Prepare reads Camera.main and renderer bounds, so it runs here on the main
                    // thread rather than on the worker.
                    SmallFeaturesCullerSettings.Instance.Prepare(_smallFeatures);
                    _maxSmallFeatures.Clear();

                    if (_lastMaxSmallFeatures != SmallFeaturesCullerSettings.Instance.maxSmallFeatures) {
                        _lastMaxSmallFeatures = SmallFeaturesCullerSettings.Instance.maxSmallFeatures;
                        _maxSmallFeatures.Capacity = _lastMaxSmallFeatures;
                    }

                    if (SmallFeaturesCullerSettings.Instance.threaded) {
                        // The copy keeps AddRenderers and RemoveRenderers from changing the list
                        // the worker reads.
                        var snapshot = new List<SmallFeature>(_smallFeatures);
                        _isUpdating = true;
                        Task.Run(() => {
                            Update(snapshot);
                        });
                    }
                    else {
                        var allowedMilliseconds = SmallFeaturesCullerSettings.Instance.frameSliceMilliseconds;
                        var i = 0;
                        var stopwatch = Stopwatch.StartNew();
                        // Yields whenever a slice exceeds frameSliceMilliseconds and restarts the
                        // stopwatch. The list is re-read after each yield, so changes made
                        // meanwhile are seen.
                        while (i < _smallFeatures.Count) {
                            _maxSmallFeatures.Add(_smallFeatures[i++]);

                            if (stopwatch.ElapsedMilliseconds > allowedMilliseconds) {
                                yield return null;
                                stopwatch = Stopwatch.StartNew();
                            }
                        }
                    }
                }
                
                yield return null;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; clearing _isUpdating lets the coroutine start its next
        /// pass.
        /// </summary>
        private void Update(List<SmallFeature> smallFeatures) {
            _isUpdating = true;
            
            var n = smallFeatures.Count;
            for (var i = 0; i < n; i++) {
                _maxSmallFeatures.Add(smallFeatures[i]);
            }
            
            _isUpdating = false;
        }
    }

    /// <summary>
    /// Start index and length of one registered block in the shared list.
    /// </summary>
    public class SmallFeatureCollectionToken {
        public int start;
        public int count;
    }

    public class SmallFeature {
        public SmallFeature(Renderer renderer) {
            this.renderer = renderer;
        }
        
        public Renderer renderer { get; private set; }
        public float sortValue;

        public static float GetSortValue(SmallFeature smallFeature) {
            return smallFeature.sortValue;
        }
    }

    /// <summary>
    /// Per-owner variant: filters once, then each frame while the owner exists sorts by sortValue
    /// ascending and enables only the first maxSmallFeatures. Example: with a limit of 2 and values
    /// 5, 1 and 3, the features scored 1 and 3 are drawn.
    /// </summary>
    public class SmallFeaturesCuller {
        private MonoBehaviour monoBehaviour;
        private int maxSmallFeatures;
        public List<SmallFeature> smallFeatures { get; private set; }

        public SmallFeaturesCuller(MonoBehaviour monoBehaviour, Renderer[] renderers, 
            float minSize, int maxSmallFeatures) {
            this.monoBehaviour = monoBehaviour;
            this.maxSmallFeatures = maxSmallFeatures;
            var rendererLength = renderers.Length;
            smallFeatures = new List<SmallFeature>(rendererLength);

            foreach (var renderer in renderers) {
                if (renderer.bounds.size.sqrMagnitude <= minSize * minSize) {
                    smallFeatures.Add(new SmallFeature(renderer));
                }
            }

            monoBehaviour.StartCoroutine(Update());
        }

        private IEnumerator Update() {
            while (monoBehaviour) {
                SmallFeaturesCullerSettings.Instance.Prepare(smallFeatures);

                smallFeatures.Sort((x, y) => {
                    return x.sortValue.CompareTo(y.sortValue);
                });

                for (var i = 0; i < smallFeatures.Count; i++) {
                    if (i < maxSmallFeatures) {
                        smallFeatures[i].renderer.enabled = true;
                    }
                    else {
                        smallFeatures[i].renderer.enabled = false;
                    }
                }

                yield return null;
            }
        }
    }
}
