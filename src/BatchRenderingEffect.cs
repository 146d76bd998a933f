/*
 * Groups the particle emulators of one effect instance and forwards play, pause, resume, stop,
 * clear, reset and update to each of them, skipping null slots. It also keeps cachedIsPlaying so
 * the controller can skip idle instances without polling every emulator. Until init runs, and
 * after destroy, every method returns without effect and isPlaying returns false.
 */
using UnityEngine;

public class BatchRenderingEffect {
    private ParticleSystemEmulator[] _particleSystemEmulators;

    #region caching

    /// <summary>
    /// Read by the controller each frame to skip idle instances; refreshed by update, play, stop,
    /// resume, isPlaying and reset.
    /// </summary>
    public bool cachedIsPlaying;

    #endregion

    public BatchRenderingEffect() {

    }

    public void init(ParticleSystemEmulator[] particleSystemEmulators) {
        _particleSystemEmulators = particleSystemEmulators;
    }

    /// <summary>
    /// Only drops the references to the emulators without calling anything on them, so afterwards
    /// the instance behaves as uninitialised.
    /// </summary>
    public void destroy() {
        if (_particleSystemEmulators != null) {
            for (int i = 0; i < _particleSystemEmulators.Length; ++i) {
                var e = _particleSystemEmulators[i];
                if (e == null) {
                    continue;
                }
                _particleSystemEmulators[i] = null;
            }
            _particleSystemEmulators = null;
        }
    }

    public void update(float dt) {
        if (_particleSystemEmulators == null) {
            return;
        }
        // The flag is recomputed from scratch and ends true only if at least one emulator was
        // playing and not paused. An instance whose emulators are all paused therefore drops out
        // of the controller's update loop on the next frame.
        cachedIsPlaying = false;
        for(int i = 0; i < _particleSystemEmulators.Length; ++i) {
            var e = _particleSystemEmulators[i];
            if (e == null || !e.isPlaying || e.isPause) {
                continue;
            }
            e.update(dt);
            cachedIsPlaying = true;
        }
    }

    public void play(Vector3 wldPos) {
        if(_particleSystemEmulators == null) {
            return;
        }
        for(int i = 0; i < _particleSystemEmulators.Length; ++i) {
            var e = _particleSystemEmulators[i];
            if(e == null) {
                continue;
            }
            e.play(wldPos);
        }
        // Set without asking the emulators, so the controller updates this instance next frame and
        // update then recomputes the flag.
        cachedIsPlaying = true;
    }

    /// <summary>
    /// Near Afterimage Particle
    /// </summary>
    public void stop() {
        if (_particleSystemEmulators == null) {
            return;
        }
        for (int i = 0; i < _particleSystemEmulators.Length; ++i) {
            var e = _particleSystemEmulators[i];
            if (e == null) {
                continue;
            }
            e.stop();
        }
        // With the flag false, the controller's update skips this instance until play or resume
        // sets it again.
        cachedIsPlaying = false;
    }

    /// <summary>
    /// Immediately Disappear All Particle
    /// </summary>
    public void clear() {
        if (_particleSystemEmulators == null) {
            return;
        }
        for (int i = 0; i < _particleSystemEmulators.Length; ++i) {
            var e = _particleSystemEmulators[i];
            if (e == null) {
                continue;
            }
            e.clear();
        }
    }

    public void pause() {
        if(_particleSystemEmulators == null) {
            return;
        }
        for(int i = 0; i < _particleSystemEmulators.Length; ++i) {
            var e = _particleSystemEmulators[i];
            if(e == null) {
                continue;
            }
            e.pause();
        }
    }

    public void resume() {
        if (_particleSystemEmulators == null) {
            return;
        }
        for (int i = 0; i < _particleSystemEmulators.Length; ++i) {
            var e = _particleSystemEmulators[i];
            if (e == null) {
                continue;
            }
            e.resume();
            // Only emulators that report playing after resuming turn the flag back on, so an
            // instance whose emulators were stopped stays idle.
            if (e.isPlaying) {
                cachedIsPlaying = true;
            }
        }
    }

    public bool isPlaying() {
        if (_particleSystemEmulators == null) {
            return false;
        }
        // Unlike update, paused emulators count as playing here because only isPlaying is tested.
        // The loop stops at the first hit.
        cachedIsPlaying = false;
        for (int i = 0; i < _particleSystemEmulators.Length; ++i) {
            var e = _particleSystemEmulators[i];
            if (e == null || !e.isPlaying) {
                continue;
            }
            cachedIsPlaying = true;
            break;
        }
        return cachedIsPlaying;
    }

    public void reset() {
        // Cleared before the null check, so even an uninitialised instance reads as idle.
        cachedIsPlaying = false;
        if (_particleSystemEmulators == null) {
            return;
        }
        for (int i = 0; i < _particleSystemEmulators.Length; ++i) {
            var e = _particleSystemEmulators[i];
            if (e == null) {
                continue;
            }
            e.reset();
        }
    }
}
