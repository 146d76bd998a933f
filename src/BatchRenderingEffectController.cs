/*
 * Manages a fixed pool of effect instances that share one batching renderer per particle system of
 * a source effect. init builds those renderers under an optional root. create then claims the
 * first free slot, builds one emulator per renderer offset by that particle system's world
 * position, and returns a handle holding the slot index. Each per-instance call resolves the
 * handle through getEffect and returns silently when nothing is found. update advances only
 * instances whose cached playing flag is set.
 */
using UnityEngine;

public class BatchRenderingEffectController {
    #region resource handle

    /// <summary>
    /// Only this private type is accepted as a handle; any other IHandle implementation resolves to
    /// no instance.
    /// </summary>
    private class Handle : IHandle {
        public int index;

        public Handle(int index) {
            this.index = index;
        }
    }

    #endregion

    /// <summary>
    /// Index-aligned with _srcParticles, with one renderer per source particle system; a null
    /// source leaves a null entry here.
    /// </summary>
    private ParticleBillboardBathcingRenderer[] _particleRenderers;
    /// <summary>
    /// Pool of size count, where a null entry is a free slot that create can claim.
    /// </summary>
    private BatchRenderingEffect[] _effects;

    private ParticleSystem[] _srcParticles;

    public BatchRenderingEffectController() {

    }

    public bool init(Effect effect, int count, Camera[] cameras, Transform root) {
        if(effect == null) {
            return false;
        }
        // Both failures below return before _effects is allocated, so a failed init leaves create
        // returning null.
        _srcParticles = effect.getParticleSystems();
        if (_srcParticles == null || _srcParticles.Length <= 0) {
            return false;
        }
        _effects = new BatchRenderingEffect[count];
        _particleRenderers = new ParticleBillboardBathcingRenderer[_srcParticles.Length];

        for (int i = 0; i < _srcParticles.Length; ++i) {
            var v = _srcParticles[i];
            if(v == null) {
                continue;
            }
            var particleRenderObject = new GameObject("(System)ParticleBillboardBathcingRenderer : " + effect.name + "." + v.name);
            if(root != null) {
                // SetParent with the default worldPositionStays keeps the new object's world
                // transform, unlike setEffectRoot.
                particleRenderObject.transform.SetParent(root);
            }
            var particleRender = particleRenderObject.AddComponent<ParticleBillboardBathcingRenderer>();
            // Each renderer gets the pool size and the cameras, since every instance's emulator
            // for index i draws through this same renderer.
            particleRender.init(v, count, cameras);
            _particleRenderers[i] = particleRender;
        }
        return true;
    }

    public void setEffectRoot(Transform root) {
        if (_particleRenderers == null) {
            return;
        }
        for (int i = 0; i < _particleRenderers.Length; ++i) {
            var effect = _particleRenderers[i];
            if (effect == null) {
                continue;
            }
            // Passing false keeps the local transform, so the renderers follow the new root.
            effect.transform.SetParent(root, false);
        }
    }

    public void setCameras(Camera[] cameras) {
        if (_particleRenderers == null) {
            return;
        }
        for (int i = 0; i < _particleRenderers.Length; ++i) {
            var effect = _particleRenderers[i];
            if (effect == null) {
                continue;
            }
            effect.setCameras(cameras);
        }
    }

    public void destroy() {
        if (_effects != null) {
            for (int i = 0; i < _effects.Length; ++i) {
                var e = _effects[i];
                if (e == null) {
                    continue;
                }
                e.destroy();
                _effects[i] = null;
            }
            _effects = null;
        }
        if (_particleRenderers != null) {
            for (int i = 0; i < _particleRenderers.Length; ++i) {
                var e = _particleRenderers[i];
                if (e == null) {
                    continue;
                }
                // Destroying the GameObject also removes the renderer component attached to it.
                MonoBehaviour.Destroy(e.gameObject);
                _particleRenderers[i] = null;
            }
            _particleRenderers = null;
        }
    }

    public void update(float dt) {
        if(_effects == null) {
            return;
        }
        for(int i = 0; i < _effects.Length; ++i) {
            var e = _effects[i];
            // Instances whose flag was cleared, for example by stop, are skipped without touching
            // their emulators.
            if (e == null || !e.cachedIsPlaying) {
                continue;
            }
            e.update(dt);
        }
    }

    public IHandle create() {
        if(_effects == null || _particleRenderers == null) {
            return null;
        }
        // First-fit search: with count 3 and slots 0 and 2 taken, the new instance lands in slot 1
        // and its handle holds index 1. A full pool returns null.
        for(int i = 0; i < _effects.Length; ++i) {
            if(_effects[i] != null) {
                continue;
            }
            var e = new BatchRenderingEffect();
            var emulators = new ParticleSystemEmulator[_particleRenderers.Length];
            for (int j = 0; j < _particleRenderers.Length; ++j) {
                var particleRenderer = _particleRenderers[j];
                if(particleRenderer == null) {
                    continue;
                }
                var emulator = new ParticleSystemEmulator();
                // The offset is read once here, so moving the source particle system later does
                // not change instances that already exist.
                emulator.init(particleRenderer, getParticleOffset(j));
                emulators[j] = emulator;
            }
            e.init(emulators);
            _effects[i] = e;
            return new Handle(i);
        }
        return null;
    }

    /// <summary>
    /// Frees the slot without calling destroy on the instance. A handle keeps its index, so one
    /// held after remove reaches whatever instance create later places in that slot.
    /// </summary>
    public void remove(IHandle hdl) {
        var handle = hdl as Handle;
        if(handle == null) {
            return;
        }
        var idx = handle.index;
        if(_effects == null || !_effects.isValidIndex(idx)) {
            return;
        }
        _effects[idx] = null;
    }

    public void play(IHandle hdl, Vector3 wldPos) {
        var e = getEffect(hdl);
        if(e == null) {
            return;
        }
        e.play(wldPos);
    }

    public void pause(IHandle hdl) {
        var e = getEffect(hdl);
        if (e == null) {
            return;
        }
        e.pause();
    }

    public void resume(IHandle hdl) {
        var e = getEffect(hdl);
        if (e == null) {
            return;
        }
        e.resume();
    }

    public void stop(IHandle hdl) {
        var e = getEffect(hdl);
        if (e == null) {
            return;
        }
        e.stop();
    }

    public void clear(IHandle hdl) {
        var e = getEffect(hdl);
        if (e == null) {
            return;
        }
        e.clear();
    }

    public bool isPlaying(IHandle hdl) {
        var e = getEffect(hdl);
        if(e == null) {
            return false;
        }
        // Recomputes the instance's cached flag as a side effect, which also decides whether
        // update advances it.
        return e.isPlaying();
    }

    public void reset() {
        if (_effects == null) {
            return;
        }
        for (int i = 0; i < _effects.Length; ++i) {
            var e = _effects[i];
            if (e == null) {
                continue;
            }
            e.reset();
        }
    }

    /// <summary>
    /// Returns null for a handle of another type, an index rejected by isValidIndex, or a freed
    /// slot.
    /// </summary>
    private BatchRenderingEffect getEffect(IHandle hdl) {
        var handle = hdl as Handle;
        if(handle == null) {
            return null;
        }
        var idx = handle.index;
        if(_effects == null || !_effects.isValidIndex(idx)) {
            return null;
        }
        return _effects[idx];
    }

    /// <summary>
    /// Returns the world position of the source particle system's transform, or zero when the index
    /// or entry is missing.
    /// </summary>
    private Vector3 getParticleOffset(int particleIndex) {
        if (_srcParticles == null || !_srcParticles.isValidIndex(particleIndex) || _srcParticles[particleIndex] == null) {
            return Vector3.zero;
        }
        return _srcParticles[particleIndex].transform.position;
    }
}
