using System.Collections.Generic;
using CarModelSystem;
using DB.Meta;
using UnityEngine;

namespace VinylSystem
{
    // Edits the livery of one car model at a time: adds, removes, orders and replaces its layers, and moves,
    // turns, sizes, mirrors and colours the layer being edited. Positions are kept in car space; screen
    // positions are projected onto the car (its colliders, or else its nominal box).
    public class VinylWrapEditor
    {
        private CarModel m_carModel;
        private Livery m_livery;
        private VinylLayer m_editingLayer;

        public bool isLiveryEditing => m_livery != null;

        public bool isLayerEditing => m_editingLayer != null;

        public VinylLayer editingLayer => m_editingLayer;

        // the layer whose editing ended last (null once the livery editing ends)
        public VinylLayer lastEditedLayer { get; private set; }

        public Livery livery => m_livery;

        public int layersCount => m_livery != null ? m_livery.layersCount : 0;

        private Transform carTransform => m_carModel != null ? m_carModel.transform : null;

        #region Livery

        public void StartEditLivery(CarModel carModel)
        {
            if (carModel == null)
            {
                throw new System.ArgumentNullException(nameof(carModel));
            }
            if (m_carModel == carModel && m_livery == carModel.livery)
            {
                return;
            }
            if (isLiveryEditing)
            {
                CompleteEditLivery();
            }

            m_carModel = carModel;
            m_livery = carModel.livery;
            if (m_livery == null)
            {
                m_carModel = null;
                throw new System.InvalidOperationException("The car model has no livery");
            }
        }

        // ends the editing; the livery bakes at once (or in the next frames while asyncLoading is on)
        public void CompleteEditLivery()
        {
            CompleteEditLayer();
            if (m_livery != null)
            {
                if (VinylSystemConfig.config.asyncLoading)
                {
                    m_livery.MarkDirty();
                }
                else
                {
                    m_livery.Bake();
                }
            }
            m_livery = null;
            m_carModel = null;
            lastEditedLayer = null;
        }

        public void RemoveAllLayers()
        {
            m_editingLayer = null;
            RequireLivery().RemoveAllLayers();
        }

        public void ReplaceAllLayers(IList<VinylLayer> layers)
        {
            m_editingLayer = null;
            RequireLivery().ReplaceLayers(layers, false);
        }

        public VinylLayer GetLayer(int index)
        {
            return m_livery != null ? m_livery.GetLayer(index) : null;
        }

        public int IndexOfLayer(VinylLayer layer)
        {
            return m_livery != null ? m_livery.IndexOf(layer) : -1;
        }

        // copies of the livery's layers, bottom first
        public List<VinylLayer> GetLayersCopy()
        {
            return m_livery != null ? m_livery.CopyLayers() : new List<VinylLayer>();
        }

        public bool IsMaxCountLayers()
        {
            return layersCount >= VinylSystemConfig.config.maxLayersCount;
        }

        // a new layer of this vinyl on top of the others, with the vinyl's default colours and angle
        public VinylLayer CreateNewLayer(int rawId)
        {
            var layer = new VinylLayer();
            layer.rawId = rawId;
            ApplyVinylDefaults(layer, VinylMetaProvider.instance.meta.GetVinylById(rawId));
            layer.angle = GetInitAngle(rawId);
            RequireLivery().InsertLayer(m_livery.layersCount, layer);
            return layer;
        }

        public void MoveLayer(VinylLayer layer, int index)
        {
            RequireLivery().MoveLayer(layer, index);
        }

        public void RemoveLayer(VinylLayer layer)
        {
            if (layer == m_editingLayer)
            {
                m_editingLayer = null;
            }
            RequireLivery().RemoveLayer(layer);
        }

        #endregion

        #region Editing layer

        public void StartEditLayer(VinylLayer layer)
        {
            if (layer == m_editingLayer)
            {
                return;
            }
            CompleteEditLayer();
            if (layer != null && RequireLivery().IndexOf(layer) < 0)
            {
                throw new System.ArgumentException("The layer is not in the edited livery");
            }
            m_editingLayer = layer;
        }

        public void CompleteEditLayer()
        {
            if (m_editingLayer == null)
            {
                return;
            }
            lastEditedLayer = m_editingLayer;
            m_editingLayer = null;
            m_livery?.MarkDirty();
        }

        // puts another layer in the place of the edited one and edits that
        public void ReplaceEditingLayer(VinylLayer layer)
        {
            if (m_editingLayer == null || layer == null)
            {
                return;
            }
            if (RequireLivery().ReplaceLayer(m_editingLayer, layer))
            {
                m_editingLayer = layer;
            }
        }

        // a copy of the edited layer just above it
        public VinylLayer DuplicateEditingLayer()
        {
            if (m_editingLayer == null)
            {
                return null;
            }
            VinylLayer copy = m_editingLayer.Copy();
            RequireLivery().InsertLayer(m_livery.IndexOf(m_editingLayer) + 1, copy);
            return copy;
        }

        // shows another vinyl in the edited layer; the colours are kept when the new vinyl has as many
        public void SetRawIdToEditingLayer(int rawId)
        {
            VinylLayer layer = RequireEditingLayer();
            VinylMeta meta = VinylMetaProvider.instance.meta.GetVinylById(rawId);
            int colorsCount = meta != null && meta.defaultColors != null ? meta.defaultColors.Length : layer.colors.Length;
            layer.rawId = rawId;
            if (layer.colors == null || layer.colors.Length != colorsCount)
            {
                ApplyVinylDefaults(layer, meta);
            }
            Changed(layer);
        }

        public void SetScreenSpacePositionToEditingLayer(Camera camera, Vector2 screenPosition)
        {
            VinylLayer layer = RequireEditingLayer();
            Transform car = carTransform;
            if (camera == null || car == null)
            {
                return;
            }

            Ray ray = camera.ScreenPointToRay(new Vector3(screenPosition.x, screenPosition.y, 0f));
            layer.position = car.InverseTransformPoint(ProjectOnCar(ray, camera, car));
            Changed(layer);
        }

        public Vector2 GetScreenSpacePositionOfEditingLayer(Camera camera)
        {
            VinylLayer layer = m_editingLayer;
            Transform car = carTransform;
            if (layer == null || camera == null || car == null)
            {
                return Vector2.zero;
            }
            Vector3 screen = camera.WorldToScreenPoint(car.TransformPoint(layer.position));
            return new Vector2(screen.x, screen.y);
        }

        // the projection rotation of the edited layer, given in world space
        public void SetRotationToEditingLayer(Quaternion worldRotation)
        {
            VinylLayer layer = RequireEditingLayer();
            Transform car = carTransform;
            layer.rotation = car != null ? Quaternion.Inverse(car.rotation) * worldRotation : worldRotation;
            Changed(layer);
        }

        public Quaternion GetWorldSpaceRotationOfEditingLayer()
        {
            VinylLayer layer = RequireEditingLayer();
            Transform car = carTransform;
            return car != null ? car.rotation * layer.rotation : layer.rotation;
        }

        // turns the edited layer about its projection axis
        public void RotateEditingLayer(float degrees)
        {
            VinylLayer layer = RequireEditingLayer();
            layer.angle = Mathf.Repeat(layer.angle + degrees, 360f);
            Changed(layer);
        }

        public void ScaleEditingLayer(float scale, float min, float max)
        {
            ScaleEditingLayer(Vector2.one * scale, min, max, false);
        }

        // sets the size of the edited layer, or adds to it; each axis is kept in [min, max]
        public void ScaleEditingLayer(Vector2 scale, float min, float max, bool additive)
        {
            VinylLayer layer = RequireEditingLayer();
            Vector2 value = additive ? layer.scale + scale : scale;
            layer.scale = new Vector2(Mathf.Clamp(value.x, min, max), Mathf.Clamp(value.y, min, max));
            Changed(layer);
        }

        // the layer mirrored onto the other side of the car too
        public void SetSymmetryToEditingLayer(bool symmetry)
        {
            VinylLayer layer = RequireEditingLayer();
            layer.isSymmetry = symmetry;
            Changed(layer);
        }

        public void SetFlipToEditingLayer(bool horizontal, bool flip)
        {
            VinylLayer layer = RequireEditingLayer();
            if (horizontal)
            {
                layer.isHorizontalFlip = flip;
            }
            else
            {
                layer.isVerticalFlip = flip;
            }
            Changed(layer);
        }

        public void SetGroupMaskToEditingLayer(int groupMask)
        {
            VinylLayer layer = RequireEditingLayer();
            layer.groupMask = groupMask;
            Changed(layer);
        }

        // the colour and material of one colour layer of the vinyl
        public void SetColorToEditingLayer(Color color, int material, int index)
        {
            VinylLayer layer = RequireEditingLayer();
            if (index < 0 || index >= layer.colors.Length)
            {
                return;
            }
            layer.colors[index] = color;
            if (layer.materialProps == null || layer.materialProps.Length != layer.colors.Length)
            {
                System.Array.Resize(ref layer.materialProps, layer.colors.Length);
            }
            layer.materialProps[index] = Mathf.Max(0, material);
            Changed(layer);
        }

        public void SetColorsToEditingLayer(Color[] colors, int[] materials)
        {
            VinylLayer layer = RequireEditingLayer();
            layer.colors = colors != null ? (Color[])colors.Clone() : new Color[0];
            int[] props = new int[layer.colors.Length];
            for (int i = 0; i < props.Length; i++)
            {
                props[i] = materials != null && i < materials.Length ? Mathf.Max(0, materials[i]) : 0;
            }
            layer.materialProps = props;
            Changed(layer);
        }

        #endregion

        private Livery RequireLivery()
        {
            if (m_livery == null)
            {
                throw new System.InvalidOperationException("No livery is being edited");
            }
            return m_livery;
        }

        private VinylLayer RequireEditingLayer()
        {
            if (m_editingLayer == null)
            {
                throw new System.InvalidOperationException("No layer is being edited");
            }
            return m_editingLayer;
        }

        private void Changed(VinylLayer layer)
        {
            layer.SetDirty();
            m_livery?.MarkDirty();
        }

        private static void ApplyVinylDefaults(VinylLayer layer, VinylMeta meta)
        {
            if (meta == null)
            {
                layer.colors = new Color[] { Color.white };
                layer.materialProps = new int[] { 0 };
                return;
            }

            layer.colors = meta.defaultColors != null ? (Color[])meta.defaultColors.Clone() : new Color[0];
            layer.materialProps = new int[layer.colors.Length];
            for (int i = 0; i < layer.materialProps.Length; i++)
            {
                int[] defaults = meta.defaultMaterialProps;
                layer.materialProps[i] = defaults != null && i < defaults.Length ? Mathf.Max(0, defaults[i]) : 0;
            }
        }

        private static float GetInitAngle(int rawId)
        {
            VinylMeta meta = VinylMetaProvider.instance.meta.GetVinylById(rawId);
            return meta != null ? meta.initAngle : 0f;
        }

        // where the ray meets the car: its colliders, else its nominal box, else the plane across its centre
        private static Vector3 ProjectOnCar(Ray ray, Camera camera, Transform car)
        {
            RaycastHit[] hits = Physics.RaycastAll(ray.origin, ray.direction, camera.farClipPlane);
            float nearest = float.MaxValue;
            Vector3 point = Vector3.zero;
            bool found = false;
            foreach (RaycastHit hit in hits)
            {
                if (hit.collider != null && hit.collider.transform.IsChildOf(car) && hit.distance < nearest)
                {
                    nearest = hit.distance;
                    point = hit.point;
                    found = true;
                }
            }
            if (found)
            {
                return point;
            }

            var localRay = new Ray(car.InverseTransformPoint(ray.origin), car.InverseTransformDirection(ray.direction));
            var box = new Bounds(CarVisualSystem.VinylSystem.LiveryBaker.CarCenter, CarVisualSystem.VinylSystem.LiveryBaker.CarSize);
            if (box.IntersectRay(localRay, out float distance))
            {
                return car.TransformPoint(localRay.GetPoint(distance));
            }

            Vector3 normal = camera.transform.forward;
            float facing = Vector3.Dot(ray.direction, normal);
            if (Mathf.Abs(facing) > 1e-5f)
            {
                float planeDistance = Vector3.Dot(car.position - ray.origin, normal) / facing;
                if (planeDistance > 0f)
                {
                    return ray.GetPoint(planeDistance);
                }
            }
            return car.position;
        }
    }
}
