/*
 * Builds and drives one player character's model instance and its effects. CharacterModel.create
 * instantiates a model prefab and caches its animator, animation event receiver, effect table and
 * top-knot nodes. collectRenderers then snapshots material copies, so that changeShaders and the
 * outline and rim-light setters can alter per-renderer materials and defaultShaders can restore
 * them. resetContent returns the instance to a hidden, parentless, default state for reuse; it
 * must restore shaders before clearing the renderer cache, and collectRenderers has to run again
 * before any shader method has an effect. Effects keeps one PlayerEffect slot per effect prefab,
 * addressed by the prefab's index, and CommonEffects exposes it through the content reset, parent
 * and destroy calls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/**
 * @brief プレイヤークラス
 */
public partial class Player : IEnemyTarget, ITrackTarget, Fire.IInvoker, Bomb.IBombOperator, FallState.IFallable, AbstractBattleUIBase.IUILink
{
    /**
     * @brief モデル管理種
     */
    public partial class CharacterModel : ContentManager.ICharaModel, ContentManager.IContent
    {
        /**
         * @brife シェーダーアウトライン可変パラメータ
         */
        [System.Serializable]
        public struct ShaderOutlineParam
        {
            /// <summary>
            /// Property IDs are resolved once, when the type is first used, so the per-material
            /// SetColor and SetFloat calls below pass ints instead of hashing the names on every
            /// call.
            /// </summary>
            public struct ID
            {
                public static readonly int COLOR = Shader.PropertyToID("_OutlineColor");
                public static readonly int WIDTH = Shader.PropertyToID("_OutlineWidth");
                public static readonly int POWER = Shader.PropertyToID("_OutlinePower");
                public static readonly int FADE_START = Shader.PropertyToID("_OutlineFadeStart");
                public static readonly int ENABLE = Shader.PropertyToID("_OutlineEnable");
            }

            /// <summary>
            /// These four values are copied as-is into every collected material by the outline
            /// overload of setShaderParam. The enable flag is not part of this struct and is set
            /// separately by setShaderEnableOutline.
            /// </summary>
            public Color color;
            public float width;
            public float power;
            public float fadeStart;
        }

        /**
         * @brief リムライントアニメーションスタイル
         */
        [System.Serializable]
        public struct ShaderRimLightStyleParam
        {
            /**
             * @brief シェーダープロパティID
             */
            public struct ID
            {
                /// <summary>
                /// Resolved once like the outline IDs. ENABLE is driven by
                /// setShaderEnableRimLightStyle, and the other four by the rim-light overload of
                /// setShaderParam.
                /// </summary>
                public static readonly int COLOR     = Shader.PropertyToID("_RimLightStyleColor");
                public static readonly int POWER_MIN = Shader.PropertyToID("_RimLightStylePowerMin");
                public static readonly int POWER_MAX = Shader.PropertyToID("_RimLightStylePowerMax");
                public static readonly int POWER_SPEED = Shader.PropertyToID("_RimLightStylePowerSpeed");
                public static readonly int ENABLE = Shader.PropertyToID("_RimLightStyleEnable");
            }

            public Color color;
            public float powMin;                                                                               //!< 最小リムライト
            public float powMax;                                                                               //!< 最大リムライト
            public float powAnimSpd;                                                                           //!< アニメーション速度
        }

        /// <summary>
        /// Instantiates the prefab and caches the nodes and components that the other methods use.
        /// A null prefab or a failed instantiation returns before any field is assigned, so the
        /// earlier state stays.
        /// </summary>
        public void create(GameObject modelPrefab)
        {
            if (modelPrefab == null)
            {
                return;
            }

            GameObject model = Object.Instantiate(modelPrefab);
            if (model == null)
            {
                return;
            }

            Animator anim = null;
            AnimEventReceiver animEvtRcvr = null;
            AbstractUnitComponent.EffectInfo[] effects = null;

            // These nodes are looked up by fixed names, and any the prefab lacks stay null. A
            // missing root makes changeTopKnot return early, and defaultTopKnot also needs both
            // original pieces.
            Transform knotRoot = model.transform.FindChildRecursively("knot_root");
            Transform topKnot = model.transform.FindChildRecursively("top_knot");
            Transform topRod = model.transform.FindChildRecursively("top_rod");

            Transform bomLiftNode = model.transform.FindChildRecursively("bom_pos");

            // Without a PlayerComponent, the animator, event receiver and effect table all stay
            // null, so every animation method below returns without doing anything.
            PlayerComponent playerCmpnt = model.GetComponent<PlayerComponent>();
            if (playerCmpnt != null)
            {
                anim = playerCmpnt.anim;
                animEvtRcvr = playerCmpnt.animEventReciever;

                // The table is copied entry by entry, with a cloned Effect array per entry, so
                // this instance does not share arrays with the component. The Effect objects
                // themselves are the same references, because Array.Clone is shallow.
                AbstractUnitComponent.EffectInfo[] oldEffInfs = playerCmpnt.effectInfos;
                if (oldEffInfs != null)
                {
                    int eLen = oldEffInfs.Length;
                    effects = new AbstractUnitComponent.EffectInfo[eLen];
                    for (int e = 0; e < eLen; e++)
                    {
                        // A skipped entry keeps its default key and a null effects array, so the
                        // copy always has the same length as the source.
                        if (oldEffInfs[e].effects == null)
                        {
                            // effectsがnullの場合はエラーの為何もしない
                            continue;
                        }

                        effects[e].key = oldEffInfs[e].key;
                        effects[e].effects = oldEffInfs[e].effects.Clone() as Effect[];
                    }
                }
            }

            if (anim != null)
            {
                // An override controller is cloned so that setSkillAnim's clip replacements change
                // only this model's controller and not the asset shared with other instances. A
                // plain controller is left as assigned.
                AnimatorOverrideController oAnimCtrl = anim.runtimeAnimatorController as AnimatorOverrideController;
                if (oAnimCtrl != null)
                {
                    anim.runtimeAnimatorController = Object.Instantiate(oAnimCtrl);
                }
            }

            _model = model;
            _topKnotRoot = knotRoot;
            _bombLiftNode = bomLiftNode;
            // _orgTopKnot and _orgTopRod keep the prefab's default top-knot and rod objects, which
            // changeTopKnot and defaultTopKnot exclude from deletion.
            _orgTopKnot = (topKnot != null) ? topKnot.gameObject : null;
            _orgTopRod = (topRod != null) ? topRod.gameObject : null;
            _anim = anim;
            _animEvtRcvr = animEvtRcvr;
            _effects = effects;

            if (_model != null)
            {
                // Runs once per created model. collectRenderers is not called here, so callers
                // need it before the shader methods do anything.
                MeshCustomizer meshCustomizer = _model.GetComponent<MeshCustomizer>();
                if (meshCustomizer != null)
                {
                    meshCustomizer.execute();
                }
            }
        }

        /// <summary>
        /// Releases the instance for good. It clears the cached references, then destroys the
        /// animator's controller (for override controllers, the per-model copy made in create) and
        /// the model object.
        /// </summary>
        public void destroyContent()
        {
            _characterId = CharacterDataManager.CharacterID.INVALID_ID;
            _orgTopKnot = null;
            _orgTopRod = null;
            _topKnotRoot = null;
            _bombLiftNode = null;

            if (_anim != null)
            {
                // The controller is destroyed before the animator reference is cleared, since it
                // cannot be reached afterwards.
                Object.Destroy(_anim.runtimeAnimatorController);
                _anim.runtimeAnimatorController = null;
                _anim = null;
            }

            _animEvtRcvr = null;
            _effects = null;

            // This only clears the renderer and material caches. Unlike resetContent, it does not
            // restore default materials, because the model is destroyed right after.
            resetRenderers();

            if (_model != null)
            {
                Object.Destroy(_model);
                _model = null;
            }
        }

        /// <summary>
        /// Returns a live instance to its idle state: default materials and top knot, restored
        /// scale, no parent, at the origin, inactive, normal animation speed, with null passed to
        /// all six event-invoker registrations.
        /// </summary>
        public void resetContent()
        {
            // Order matters here. defaultShaders needs _renderers and _defaultMaterials, and
            // resetRenderers clears both, so swapping these calls would leave the modified
            // materials on the model.
            defaultShaders();
            resetRenderers();

            defaultTopKnot();

            // Restores the scale saved when the model was last hidden by scale, before the model
            // is detached below.
            setVisibleByScale(true);

            if (_model != null)
            {
                // SetParent(null) keeps the world transform, so position and rotation are reset
                // explicitly afterwards so that reuse starts at the origin.
                _model.transform.SetParent(null);
                _model.transform.position = Vector3.zero;
                _model.transform.localRotation = Quaternion.identity;
                _model.SetActive(false);
            }

            // setAnimSpeed has no active check, so it still applies after SetActive(false) above,
            // unlike the other animator setters.
            setAnimSpeed(1f);

            if (_animEvtRcvr != null)
            {
                _animEvtRcvr.registerEffectEventInvoker(null);
                _animEvtRcvr.registerSoundEventInvoker(null);
                _animEvtRcvr.registerVoiceEventInvoker(null);
                _animEvtRcvr.registerVibrationEventInvoker(null);
                _animEvtRcvr.registerColliderEventInvoker(null);
                _animEvtRcvr.registerObjectEventInvoker(null);
            }
        }

        /// <summary>
        /// Parents with worldPositionStays false, so the model keeps its local position, rotation
        /// and scale relative to the new parent. Without a model this does nothing.
        /// </summary>
        public void setContentParent(Transform parent)
        {
            if (_model == null)
            {
                return;
            }
            _model.transform.SetParent(parent, false);
        }

        /// <summary>
        /// Swaps the top knot for a fresh instance of topKnotPrefab under _topKnotRoot and hides
        /// the original knot. The original rod is shown only when rodEnable is true. Nothing
        /// happens without a model, a root or a prefab.
        /// </summary>
        public void changeTopKnot(GameObject topKnotPrefab, bool rodEnable)
        {
            if (_model == null || _topKnotRoot == null || topKnotPrefab == null)
            {
                return;
            }

            //
            // クローンを作成し、すでにあるクローンを破棄
            //
            int cLen = _topKnotRoot.childCount;
            // Object.Destroy is deferred to the end of the frame, so childCount and the GetChild
            // indexes stay stable while this loop runs. The originals are skipped, so only earlier
            // replacements are removed.
            for (int c = 0; c < cLen; c++)
            {
                Transform clone = _topKnotRoot.GetChild(c);
                if (clone.gameObject == _orgTopKnot || clone.gameObject == _orgTopRod)
                {
                    continue;
                }
                Object.Destroy(clone.gameObject);
            }

            GameObject topKnot = Object.Instantiate(topKnotPrefab);
            if (topKnot != null)
            {
                // worldPositionStays false keeps the prefab's local offsets, which places the new
                // knot relative to the root.
                topKnot.transform.SetParent(_topKnotRoot, false);

                MeshCustomizer meshCustomizer = topKnot.GetComponent<MeshCustomizer>();
                if (meshCustomizer != null)
                {
                    meshCustomizer.execute();
                }
            }

            //
            // デフォルトのモデルを無効化
            //
            if (_orgTopKnot != null)
            {
                _orgTopKnot.SetActive(false);
            }
            if (_orgTopRod != null)
            {
                _orgTopRod.SetActive(rodEnable);
            }
        }

        /// <summary>
        /// Undoes changeTopKnot by removing every replacement child and showing both original
        /// pieces again. It does nothing unless the root and both originals were found in create.
        /// </summary>
        public void defaultTopKnot()
        {
            if (_topKnotRoot == null || _orgTopKnot == null || _orgTopRod == null)
            {
                return;
            }

            //
            // クローンがあったら破棄しておく
            //
            int cLen = _topKnotRoot.childCount;
            // Same deferred-destroy loop as in changeTopKnot: replacements vanish at frame end,
            // while the originals, re-enabled below, stay.
            for (int c = 0; c < cLen; c++)
            {
                Transform clone = _topKnotRoot.GetChild(c);
                if (clone.gameObject == _orgTopKnot || clone.gameObject == _orgTopRod)
                {
                    continue;
                }
                Object.Destroy(clone.gameObject);
            }

            if (_orgTopKnot != null)
            {
                _orgTopKnot.SetActive(true);
            }
            if (_orgTopRod != null)
            {
                _orgTopRod.SetActive(true);
            }
        }

        /// <summary>
        /// Rebuilds the renderer list from the model's mesh and skinned mesh renderers, after
        /// dropping any previous cache. It then snapshots each renderer's materials as new copies
        /// in _defaultMaterials, whose row r belongs to _renderers[r]; defaultShaders restores from
        /// these rows.
        /// </summary>
        public void collectRenderers()
        {
            resetRenderers();

            MeshRenderer[] mRenderers = model.GetComponentsInChildren<MeshRenderer>();
            SkinnedMeshRenderer[] sRenderers = model.GetComponentsInChildren<SkinnedMeshRenderer>();
            ArrayUtility.merge(out _renderers, mRenderers, sRenderers);
            // A null merge result leaves _defaultMaterials and _useShaderNames null as cleared
            // above, so the shader methods stay no-ops.
            if(_renderers == null)
            {
                return;
            }

            int mCount = 0;
            // Rows stay null for null renderers, and entries stay null for empty material slots,
            // which keeps indexes aligned with _renderers and each renderer's slot order. Example:
            // renderer 0 with [A, empty] and renderer 1 with [B] give [[copy of A, null], [copy of
            // B]] and an mCount of 2.
            Material[][] materials = new Material[_renderers.Length][];
            for(int r = 0; r < _renderers.Length; r++)
            {
                Renderer renderer = _renderers[r];
                if(renderer == null ||
                   renderer.sharedMaterials == null)
                {
                    continue;
                }

                int masLen = renderer.sharedMaterials.Length;
                materials[r] = new Material[masLen];
                for(int ma = 0; ma < masLen; ma++)
                {
                    if(renderer.sharedMaterials[ma] == null)
                    {
                        continue;
                    }
                    // The copy is cached rather than the shared asset, so later edits to the asset
                    // do not alter the stored defaults.
                    materials[r][ma] = Object.Instantiate(renderer.sharedMaterials[ma]);
                    mCount++;
                }
            }
            _defaultMaterials = materials;

            if(mCount > 0)
            {
                // Names are taken from the copies in renderer and slot order, flattened, so the
                // example above yields [shader name of A, shader name of B]. A copy whose shader
                // is null is skipped without advancing sn, and the array then ends in null
                // entries.
                _useShaderNames = new string[mCount];
                int sn = 0;
                for (int m = 0; m < materials.Length; m++)
                {
                    Material[] ma = materials[m];
                    if(ma == null)
                    {
                        continue;
                    }
                    for(int d = 0; d < ma.Length; d++)
                    {
                        Material target = ma[d];
                        if(target == null || target.shader == null)
                        {
                            continue;
                        }
                
                        if(!_useShaderNames.isValidIndex(sn))
                        {
                            continue;
                        }
                        _useShaderNames[sn] = target.shader.name;

                        sn++;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the shader of each per-renderer material whose current shader name is a key of
        /// changeTbl, and moves that material to the Transparent render queue (3000). Materials
        /// whose shader is not listed keep both their shader and their queue. Working on
        /// renderer.materials leaves the shared assets unchanged.
        /// </summary>
        public void changeShaders(Dictionary<string, Shader> changeTbl)
        {
            if(_renderers == null ||
               changeTbl == null)
            {
                return;
            }

            for (int r = 0; r < _renderers.Length; r++)
            {
                Renderer renderer = _renderers[r];
                if (renderer == null ||
                    renderer.materials == null)
                {
                    continue;
                }

                for (int md = 0; md < renderer.materials.Length; md++)
                {
                    if(renderer.materials[md] == null)
                    {
                        continue;
                    }

                    // The match is by exact shader name, so an already switched material changes
                    // again only if its new shader's name is also a key.
                    string shaderName = renderer.materials[md].shader.name;
                    Shader newShader;
                    if(!changeTbl.TryGetValue(shaderName, out newShader))
                    {
                        continue;
                    }

                    renderer.materials[md].shader = newShader;
                    renderer.materials[md].renderQueue = (int)RenderQueue.Transparent;
                }
            }
        }

        /// <summary>
        /// Gives each renderer its row of material copies from collectRenderers, which brings back
        /// the shaders and render queues those copies had when collected. Renderers without a
        /// matching row are left as they are.
        /// </summary>
        public void defaultShaders()
        {
            if(_renderers == null ||
               _defaultMaterials == null)
            {
                return;
            }

            for (int r = 0; r < _renderers.Length; r++)
            {
                if(!_defaultMaterials.isValidIndex(r))
                {
                    continue;
                }

                Renderer renderer = _renderers[r];
                if(renderer == null ||
                   renderer.materials == null)
                {
                    continue;
                }

                renderer.materials = _defaultMaterials[r];
            }
        }

        /// <summary>
        /// Writes 1 to the outline enable property of every material instance when enable is true,
        /// and 0 otherwise. Color, width, power and fade start keep whatever setShaderParam last
        /// wrote.
        /// </summary>
        public void setShaderEnableOutline(bool enable)
        {
            if(_renderers == null)
            {
                return;
            }
            float pow = enable ? 1f : 0f;

            for(int r = 0; r < _renderers.Length; r++)
            {
                Renderer renderer = _renderers[r];
                if(renderer == null ||
                   renderer.materials == null)
                {
                    continue;
                }

                for(int m = 0; m < renderer.materials.Length; m++)
                {
                    if(renderer.materials[m] == null)
                    {
                        continue;
                    }

                    renderer.materials[m].SetFloat(ShaderOutlineParam.ID.ENABLE, pow);
                }
            }
        }

        /// <summary>
        /// Same pattern as setShaderEnableOutline, but for the rim-light enable property: true
        /// writes 1 and false writes 0.
        /// </summary>
        public void setShaderEnableRimLightStyle(bool enable)
        {
            if (_renderers == null)
            {
                return;
            }
            float pow = enable ? 1f : 0f;

            for (int r = 0; r < _renderers.Length; r++)
            {
                Renderer renderer = _renderers[r];
                if (renderer == null ||
                   renderer.materials == null)
                {
                    continue;
                }

                for (int m = 0; m < renderer.materials.Length; m++)
                {
                    if (renderer.materials[m] == null)
                    {
                        continue;
                    }

                    renderer.materials[m].SetFloat(ShaderRimLightStyleParam.ID.ENABLE, pow);
                }
            }
        }

        /// <summary>
        /// Copies all four outline values into every per-renderer material. It has no effect until
        /// collectRenderers has filled _renderers.
        /// </summary>
        public void setShaderParam(ShaderOutlineParam param)
        {
            if(_renderers == null)
            {
                return;
            }

            for(int r = 0; r < _renderers.Length; r++)
            {
                Renderer renderer = _renderers[r];
                if(renderer == null ||
                   renderer.materials == null)
                {
                    continue;
                }

                for(int m = 0; m < renderer.materials.Length; m++)
                {
                    if(renderer.materials[m] == null)
                    {
                        continue;
                    }

                    renderer.materials[m].SetColor(ShaderOutlineParam.ID.COLOR, param.color);
                    renderer.materials[m].SetFloat(ShaderOutlineParam.ID.WIDTH, param.width);
                    renderer.materials[m].SetFloat(ShaderOutlineParam.ID.POWER, param.power);
                    renderer.materials[m].SetFloat(ShaderOutlineParam.ID.FADE_START, param.fadeStart);
                }
            }
        }

        /// <summary>
        /// Rim-light counterpart of the outline overload: powMin, powMax and powAnimSpd go
        /// unchanged to the min, max and speed properties.
        /// </summary>
        public void setShaderParam(ShaderRimLightStyleParam param)
        {
            if (_renderers == null)
            {
                return;
            }

            for (int r = 0; r < _renderers.Length; r++)
            {
                Renderer renderer = _renderers[r];
                if (renderer == null ||
                   renderer.materials == null)
                {
                    continue;
                }

                for (int m = 0; m < renderer.materials.Length; m++)
                {
                    if (renderer.materials[m] == null)
                    {
                        continue;
                    }
                    
                    renderer.materials[m].SetColor(ShaderRimLightStyleParam.ID.COLOR, param.color);
                    renderer.materials[m].SetFloat(ShaderRimLightStyleParam.ID.POWER_MIN, param.powMin);
                    renderer.materials[m].SetFloat(ShaderRimLightStyleParam.ID.POWER_MAX, param.powMax);
                    renderer.materials[m].SetFloat(ShaderRimLightStyleParam.ID.POWER_SPEED, param.powAnimSpd);
                }
            }
        }

        /// <summary>
        /// Hides the model by setting its scale to zero and shows it by restoring the scale saved
        /// at hide time. The equality guard keeps a repeated hide from saving the zero scale over
        /// the real one. Example: with scale (2,2,2), hide saves (2,2,2) and sets zero, a second
        /// hide returns early, and show restores (2,2,2).
        /// </summary>
        public void setVisibleByScale(bool isVisible)
        {
            if(_model == null ||
               _isVisibleByScale == isVisible)
            {
                return;
            }

            _isVisibleByScale = isVisible;
            if(isVisible)
            {
                _model.transform.localScale = _scaleWhenVisible;
            }
            else
            {
                _scaleWhenVisible = _model.transform.localScale;
                _model.transform.localScale = Vector3.zero;
            }
        }

        /// <summary>
        /// Puts the four clips from the skill assets into the named slots of this model's override
        /// controller. A model whose controller is not an override controller is left unchanged.
        /// </summary>
        public void setSkillAnim(AbstractPlayerSkillAssets assets)
        {
            if (_anim == null || assets == null)
            {
                return;
            }

            AnimatorOverrideController oAnimCtrl = _anim.runtimeAnimatorController as AnimatorOverrideController;
            if (oAnimCtrl == null)
            {
                return;
            }

            setAnimClip(oAnimCtrl, "spSkillBegin", assets.startClip);
            setAnimClip(oAnimCtrl, "spSkillLoop", assets.loopClip);
            setAnimClip(oAnimCtrl, "spSkillEnd", assets.endClip);
            setAnimClip(oAnimCtrl, "spSkillOneShot", assets.oneShotClip);

            // Update(0f) makes the animator evaluate with the new clips at once, without advancing
            // time. An inactive animator is skipped.
            if (_anim.isActiveAndEnabled)
            {
                _anim.Update(0f);
            }
        }

        /// <summary>
        /// The parameter setters drop the call when the animator is missing or inactive. The value
        /// is not stored for later, so a setting made while the model is inactive is lost.
        /// </summary>
        public void setAnimBool(int id, bool value)
        {
            if(_anim == null ||
               !_anim.isActiveAndEnabled)
            {
                return;
            }
            _anim.SetBool(id, value);
        }

        public void setAnimTrigger(int id)
        {
            if (_anim == null ||
               !_anim.isActiveAndEnabled)
            {
                return;
            }
            _anim.SetTrigger(id);
        }

        public void setAnimFloat(int id, float value)
        {
            if(_anim == null ||
               !_anim.isActiveAndEnabled)
            {
                return;
            }
            _anim.SetFloat(id, value);
        }

        public void setAnimSpeed(float spd)
        {
            if(_anim == null)
            {
                return;
            }
            _anim.speed = spd;
        }

        public void resetAnimTrigger(int id)
        {
            if(_anim == null ||
               !_anim.isActiveAndEnabled)
            {
                return;
            }
            _anim.ResetTrigger(id);
        }

        /// <summary>
        /// Clears each listed trigger, so that one set but not consumed before the model was hidden
        /// or reused cannot fire a transition later. Triggers not listed here keep their state.
        /// </summary>
        public void resetAnimTriggers()
        {
            if(_anim == null ||
               !_anim.isActiveAndEnabled)
            {
                return;
            }

            _anim.ResetTrigger(ANIM.TRIG_START_SP_IDLE);
            _anim.ResetTrigger(ANIM.TRIG_START_PUNCH);
            _anim.ResetTrigger(ANIM.TRIG_START_KICK);
            _anim.ResetTrigger(ANIM.TRIG_START_STUN);
            _anim.ResetTrigger(ANIM.TRIG_END_STUN);
            _anim.ResetTrigger(ANIM.TRIG_START_BOUND);
            _anim.ResetTrigger(ANIM.TRIG_END_BOUND);
            _anim.ResetTrigger(ANIM.TRIG_START_THROW);
            _anim.ResetTrigger(ANIM.TRIG_START_SLIP);
            _anim.ResetTrigger(ANIM.TRIG_END_SLIP);
            _anim.ResetTrigger(ANIM.TRIG_LAND_DEADH_BY_FRONT);
            _anim.ResetTrigger(ANIM.TRIG_LAND_DEADH_BY_BACK);
            _anim.ResetTrigger(ANIM.TRIG_LEAP_DEADH_BY_FRONT);
            _anim.ResetTrigger(ANIM.TRIG_LEAP_DEADH_BY_BACK);
            _anim.ResetTrigger(ANIM.TRIG_PRESS_DEADH);
            _anim.ResetTrigger(ANIM.TRIG_FALL_DEATH);
            _anim.ResetTrigger(ANIM.TRIG_WIN);
            _anim.ResetTrigger(ANIM.TRIG_LOSE);
            _anim.ResetTrigger(ANIM.TRIG_ONE_SHOT_SPECIAL_SKILL);
        }

        /// <summary>
        /// Sets the BOOL_END flag and immediately steps the animator one second forward with
        /// Update(1f), so the flag is evaluated within this call rather than on the next frame.
        /// </summary>
        public void exitTerminalAnim()
        {
            if(_anim == null ||
               !_anim.isActiveAndEnabled)
            {
                return;
            }
            _anim.SetBool(ANIM.BOOL_END, true);
            _anim.Update(1f);
        }

        /// <summary>
        /// Returns the tag hash, not the name hash, of the current state on the given layer, so
        /// states that share a tag give the same value. It returns 0 when the animator is missing
        /// or inactive.
        /// </summary>
        public int getCurAnimHash(int layerIndex)
        {
            if(_anim == null ||
               !_anim.isActiveAndEnabled)
            {
                return 0;
            }
            return _anim.GetCurrentAnimatorStateInfo(layerIndex).tagHash;
        }

        /// <summary>
        /// Drops the renderer list, the material copy table and the shader name list, so every
        /// shader method returns early until collectRenderers runs again.
        /// </summary>
        private void resetRenderers()
        {
            if(_renderers != null)
            {
                for (int r = 0; r < _renderers.Length; r++)
                {
                    _renderers[r] = null;
                }
                _renderers = null;
            }
            
            if(_defaultMaterials != null)
            {
                for(int d = 0; d < _defaultMaterials.Length; d++)
                {
                    Material[] mat = _defaultMaterials[d];
                    if(mat == null)
                    {
                        continue;
                    }

                    for(int m = 0; m < mat.Length; m++)
                    {
                        mat[m] = null;
                    }
                    mat = null;
                }
                _defaultMaterials = null;
            }

            _useShaderNames = null;
        }
    }

    /*
     * @brief コモンエフェクト管理種
     */
    public class CommonEffects : Effects, ContentManager.IContent
    {
        public CommonEffects()
        {

        }

        /// <summary>
        /// Stops every effect and then deactivates all of them, including those with auto-switch
        /// off, which stopAll alone would leave active.
        /// </summary>
        public void resetContent()
        {
            stopAll();
            setActiveAll(false);
        }

        public void setContentParent(Transform parent)
        {
            setParentAll(parent);
        }

        public void destroyContent()
        {
            destroy();
        }
    }

    /*
     * @brief エフェクト管理情報
     */
    public class Effects
    {
        public const int INVALID_EFF_ID = -1;

        /// <summary>
        /// Holds one slot per prefab passed to create, at the prefab's index. A slot whose prefab
        /// was null or failed to instantiate keeps a default value with a null effect, which the
        /// methods here skip.
        /// </summary>
        private PlayerEffect[] _effects = null;

        public Effects()
        {

        }

        /// <summary>
        /// Instantiates each prefab, deactivates it at once, and stores its Effect component in a
        /// fresh PlayerEffect with auto-switch off. A second call replaces the whole slot array.
        /// </summary>
        public void create(GameObject[] prefabs)
        {
            if (prefabs == null)
            {
                return;
            }

            _effects = new PlayerEffect[prefabs.Length];
            for (int e = 0; e < prefabs.Length; e++)
            {
                GameObject prefab = prefabs[e];
                if (prefab == null)
                {
                    continue;
                }

                GameObject effect = Object.Instantiate(prefab);
                if (effect == null)
                {
                    continue;
                }
                effect.SetActive(false);

                _effects[e] = PlayerEffect.create();
                // GetComponent returns null when the instance has no Effect, and that slot then
                // behaves like an empty one.
                _effects[e].effect = effect.GetComponent<Effect>();
            }
        }

        public void destroy()
        {
            if (_effects == null)
            {
                return;
            }

            for (int e = 0; e < _effects.Length; e++)
            {
                Effect effect = _effects[e].effect;
                if (effect == null)
                {
                    continue;
                }
                GameObject effectObj = effect.gameObject;
                if (effectObj == null)
                {
                    continue;
                }

                // reset() is called on the array element itself, so the stored slot's effect
                // reference is cleared before its object is destroyed.
                _effects[e].reset();
                Object.Destroy(effectObj);
                effectObj = null;
            }
        }

        /// <summary>
        /// worldPositionStays false keeps each effect's local offset relative to the new parent.
        /// </summary>
        public void setParentAll(Transform parent)
        {
            if (_effects == null)
            {
                return;
            }

            for (int e = 0; e < _effects.Length; e++)
            {
                Effect effect = _effects[e].effect;
                if (effect == null)
                {
                    continue;
                }
                effect.transform.SetParent(parent, false);
            }
        }

        public void setActiveAll(bool isActive)
        {
            if (_effects == null)
            {
                return;
            }

            for (int e = 0; e < _effects.Length; e++)
            {
                Effect effect = _effects[e].effect;
                if (effect == null)
                {
                    continue;
                }
                GameObject effectObj = effect.gameObject;
                if (effectObj == null)
                {
                    continue;
                }
                effectObj.SetActive(isActive);
            }
        }

        public void pauseAll()
        {
            if (_effects == null)
            {
                return;
            }

            for (int e = 0; e < _effects.Length; e++)
            {
                Effect effect = _effects[e].effect;
                if (effect == null)
                {
                    continue;
                }
                effect.pause();
            }
        }

        public void resumeAll()
        {
            if (_effects == null)
            {
                return;
            }

            for (int e = 0; e < _effects.Length; e++)
            {
                Effect effect = _effects[e].effect;
                if (effect == null)
                {
                    continue;
                }
                effect.resume();
            }
        }

        /// <summary>
        /// Stops every effect, then deactivates only those with auto-switch on. Effects with it off
        /// keep their active state, which matches stopEffect.
        /// </summary>
        public void stopAll()
        {
            if (_effects == null)
            {
                return;
            }

            for (int e = 0; e < _effects.Length; e++)
            {
                PlayerEffect ePlayer = _effects[e];

                Effect effect = ePlayer.effect;
                if (effect == null)
                {
                    continue;
                }
                effect.stop();

                GameObject effectObj = effect.gameObject;
                if (effectObj == null)
                {
                    continue;
                }

                if (ePlayer.isAutoSwitchActive)
                {
                    effectObj.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Deactivates the first auto-switch effect found that is active and has finished playing,
        /// then stops, so one finished effect is handled per call. Example: if slots 0 and 2 have
        /// both finished, this call deactivates 0, and the next call skips the now inactive 0 and
        /// deactivates 2.
        /// </summary>
        public void updateActive()
        {
            if (_effects == null)
            {
                return;
            }

            for (int e = 0; e < _effects.Length; e++)
            {
                PlayerEffect ePlayer = _effects[e];
                if (!ePlayer.isAutoSwitchActive)
                {
                    continue;
                }

                Effect effect = ePlayer.effect;
                if (effect == null ||
                    !effect.isActiveAndEnabled ||
                    effect.isPlaying())
                {
                    continue;
                }

                GameObject effectObj = effect.gameObject;
                if (effectObj == null)
                {
                    continue;
                }

                effectObj.SetActive(false);
                break;
            }
        }

        public void setVisibleByPosition(int effIdx, bool isVisible)
        {
            PlayerEffect effect;
            if(!tryGetEffect(effIdx, out effect))
            {
                return;
            }
            effect.setVisibleByPosition(isVisible);
            // tryGetEffect hands back a copy of the struct, so the changed copy must be written
            // back to the slot. Without this write, the stored visibility flag would stay as it
            // was.
            _effects[effIdx] = effect;
        }

        public void setParent(int effIdx, Transform parent)
        {
            PlayerEffect effect;
            if (!tryGetEffect(effIdx, out effect))
            {
                return;
            }

            Effect e = effect.effect;
            if (e == null)
            {
                return;
            }
            e.transform.SetParent(parent, false);
        }

        /// <summary>
        /// Turning auto-switch off activates the object, so from then on it stays shown regardless
        /// of play and stop. Turning it on leaves the current active state alone.
        /// </summary>
        public void setIsAutoSwitchActive(int effIdx, bool value)
        {
            if (_effects == null)
            {
                return;
            }

            if (!_effects.isValidIndex(effIdx))
            {
                return;
            }
            _effects[effIdx].isAutoSwitchActive = value;

            if (!value)
            {
                Effect effect = _effects[effIdx].effect;
                if (effect == null)
                {
                    return;
                }
                GameObject effectObj = effect.gameObject;
                if (effectObj == null)
                {
                    return;
                }
                effectObj.SetActive(true);
            }
        }

        /// <summary>
        /// Returns a copy of the slot. For an invalid index it returns a fresh PlayerEffect whose
        /// effect is null, which the positioned overloads use to skip moving anything. The object
        /// is activated only for auto-switch effects; others play in whatever active state they
        /// have.
        /// </summary>
        public PlayerEffect playEffect(int effIdx)
        {
            PlayerEffect ePlayer;
            if (!tryGetEffect(effIdx, out ePlayer))
            {
                return ePlayer;
            }

            Effect eEffect = ePlayer.effect;
            if (eEffect == null)
            {
                return ePlayer;
            }

            GameObject effectObj = eEffect.gameObject;
            if (effectObj == null)
            {
                return ePlayer;
            }

            if (ePlayer.isAutoSwitchActive)
            {
                effectObj.SetActive(true);
            }
            eEffect.play();

            return ePlayer;
        }

        /// <summary>
        /// Plays the effect and then moves it to world position pos. An invalid index or an empty
        /// slot makes it a no-op.
        /// </summary>
        public PlayerEffect playEffect(int effIdx, Vector3 pos)
        {
            PlayerEffect ePlayer = playEffect(effIdx);

            Effect eEffect = ePlayer.effect;
            if (eEffect == null)
            {
                return ePlayer;
            }
            eEffect.transform.position = pos;

            return ePlayer;
        }

        /// <summary>
        /// Same as the positioned overload, but it also sets the world rotation after play starts.
        /// </summary>
        public PlayerEffect playEffect(int effIdx, Vector3 pos, Quaternion rot)
        {
            PlayerEffect ePlayer = playEffect(effIdx);

            Effect eEffect = ePlayer.effect;
            if (eEffect == null)
            {
                return ePlayer;
            }
            eEffect.transform.position = pos;
            eEffect.transform.rotation = rot;

            return ePlayer;
        }

        /// <summary>
        /// Does nothing for an effect that is not playing, so its active state is left alone too.
        /// Otherwise it stops the effect and deactivates it only when auto-switch is on.
        /// </summary>
        public void stopEffect(int effIdx)
        {
            PlayerEffect ePlayer;
            if (!tryGetEffect(effIdx, out ePlayer))
            {
                return;
            }

            Effect effect = ePlayer.effect;
            if (effect == null || !effect.isPlaying())
            {
                return;
            }

            effect.stop();
            GameObject effectObj = effect.gameObject;
            if (effectObj == null)
            {
                return;
            }

            if (ePlayer.isAutoSwitchActive)
            {
                effectObj.SetActive(false);
            }
        }

        public void setEffectPos(int effIdx, Vector3 pos)
        {
            PlayerEffect ePlayer;
            if (!tryGetEffect(effIdx, out ePlayer))
            {
                return;
            }

            Effect eEffect = ePlayer.effect;
            if (eEffect == null)
            {
                return;
            }
            eEffect.transform.position = pos;
        }

        /// <summary>
        /// On failure, dst is a fresh PlayerEffect with a null effect rather than an uninitialized
        /// value. On success, dst is a copy of the slot, and changes to it stick only if written
        /// back to _effects.
        /// </summary>
        private bool tryGetEffect(int effIdx, out PlayerEffect dst)
        {
            if (_effects == null ||
                !_effects.isValidIndex(effIdx))
            {
                dst = PlayerEffect.create();
                return false;
            }

            dst = _effects[effIdx];
            return true;
        }
    }

    /*
     * @brief プレイヤーエフェクト管理
     */
    public struct PlayerEffect
    {
        public Effect   effect;                                                                                //!< エフェクト
        public bool     isAutoSwitchActive;                                                                    //!< playでオブジェクトをアクティブにするか
        private bool isVisibleByPosition;                                                                      // 座標変更によって非表示状態かどうか

        /// <summary>
        /// isVisibleByPosition is set to true before reset runs, so reset's
        /// setVisibleByPosition(true) returns early and never reaches the null effect's transform.
        /// </summary>
        public static PlayerEffect create()
        {
            PlayerEffect ePlayer = new PlayerEffect()
            {
                effect = null,
                isVisibleByPosition = true,
                isAutoSwitchActive = false,
            };
            ePlayer.reset();
            return ePlayer;
        }

        public void reset()
        {
            effect = null;
            setVisibleByPosition(true);
            isAutoSwitchActive = false;
        }

        /// <summary>
        /// Hides the effect by shifting localPosition by INVISIBLE_BY_POSITION_OFFSET and shows it
        /// by shifting it back, and the equality guard keeps the shifts from stacking. Example: at
        /// local position p, hide gives p plus the offset, a second hide is ignored, and show gives
        /// p again. effect must be non-null whenever the state actually changes.
        /// </summary>
        public void setVisibleByPosition(bool isVisible)
        {
            if(isVisibleByPosition == isVisible)
            {
                return;
            }
            isVisibleByPosition = isVisible;

            effect.transform.localPosition += isVisible ? -INVISIBLE_BY_POSITION_OFFSET : INVISIBLE_BY_POSITION_OFFSET;
        }
    }

    /*
     * @brief ボイス情報
     */
    public partial struct Voice
    {
        /// <summary>
        /// Each field holds the string entries for the situation its name gives.
        /// </summary>
        public string[] startBattle;
        public string[] fear;
        public string[] knockBack;
        public string[] bombThrow;
        public string[] idle;
        public string[] dead;
        public string[] explosiveDeath;
        public string[] resurrectionFromOutside;
        public string[] suddenDeath;
        public string[] pressureDeath;
        public string[] getSkullItem;
        public string[] battleWin;
        public string[] matchWin;
        public string[] draw;
        public string[] goal;
        public string[] jump;
        public string[] genericAction;
        public string[] spIdleSe;

        /// <summary>
        /// create returns every array as null, so readers of any field must handle a null array.
        /// </summary>
        public static Voice create()
        {
            return new Voice()
            {
                startBattle = null,
                fear = null,
                knockBack = null,
                bombThrow = null,
                idle = null,
                dead = null,
                explosiveDeath = null,
                resurrectionFromOutside = null,
                suddenDeath = null,
                pressureDeath = null,
                getSkullItem = null,
                battleWin = null,
                matchWin = null,
                draw = null,
                goal = null,
                jump = null,
                genericAction = null,
                spIdleSe = null,
            };
        }
    }
}
