/*
 * A scrollable option picker that tracks one unbounded float position measured in options:
 * rounding it picks the selected option, wrapped modulo the option count, and the remainder shifts
 * the label container by a fraction of an option. Pointer events start and end a Drag snapshot,
 * and Update turns pointer movement into position. After a release, a flick keeps spinning with
 * friction, and then the position eases back to the nearest option. Awake must run before anything
 * else, because it fills currentOptionDefs and the displayRefs labels that every other member
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace GameCommon.Dialogs
{
    /// <summary>
    /// A scrollable list of options, with only a few options visible at a time. Based on Steam's spinners.
    /// Internally, a list of text fields is repeatedly cycled to create this effect, which is really inefficient,
    /// but super minimal and portable.
    /// Also exposes TextMeshPro's font fallback functionality to display languages that aren't handled correctly
    /// by the native OS, such as arabic.
    /// </summary>
    public class OptionSpinner : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IScrollHandler
    {
        [Tooltip("The available options to select from")]
        public List<OptionDef> optionDefs = new List<OptionDef>();
        [Tooltip("The object that will contain the visible options. Recommended to have a layout component to control option positioning")]
        public RectTransform optionContainer;
        [Tooltip("The object that will be cloned to create the visible options. Must have a TextWrapper component somewhere")]
        public RectTransform optionTemplate;
        [Tooltip("The object through which the options will be visible. Recommended to have a mask component")]
        public RectTransform viewport;
        [Tooltip("Direction the spinner rotates")]
        public bool horizontal = false;
        [Tooltip("Makes each option 'click' into place when dragging the spinner")]
        public bool ratcheted = true;
        [Tooltip("Allow the spinner to freewheel when flicked after dragging")]
        public bool throwable = true;
        [Tooltip("Rate at which the spinner nudges itself to the nearest option")]
        public float recentreSpeed = 5;
        [Tooltip("Rate that spinner deccelerates when freewheeling")]
        public float frictionCoefficient = 0.01f;
        [Tooltip("Can be toggled off to disable the spinner")]
        public bool interactable = true;

        /// Rate that spinner nudges itself when mousewheel is scrolled
        private const float MOUSEWHEEL_SPEED = 0.5f;

        /// <summary>
        /// In option units and never wrapped, so 7.3 with 3 options shows option 1, offset by 0.3
        /// of an option.
        /// </summary>
        private float spinnerPosition = 0;
        /// <summary>
        /// Options per second, set when a drag is released and decayed in Update.
        /// </summary>
        private float spinnerSpeed = 0;
        /// <summary>
        /// A copy of optionDefs that is never empty, so edits to optionDefs only show after
        /// RefreshOptions.
        /// </summary>
        private List<OptionDef> currentOptionDefs;
        /// <summary>
        /// Non-null only between pointer down and pointer up; while it is set, Update follows the
        /// pointer instead of coasting or recentring.
        /// </summary>
        private Drag drag;
        /// <summary>
        /// Captured in Awake; UpdateDisplay always positions the container relative to this point.
        /// </summary>
        private Vector2 optionContainerOrigin;
        /// <summary>
        /// Keys run from -viewOffset to +viewOffset and give each label's distance from the
        /// selected option.
        /// </summary>
        private Dictionary<int, TextWrapper> displayRefs = new Dictionary<int, TextWrapper>();

        /// Index of the selected option
        public int selectedIndex
        {
            get
            {
                return PositionToOptionIndex(spinnerPosition);
            }
            set
            {
                DoSetSelectedIndex(value);
                UpdateDisplay();
            }
        }
        /// Value of the selected option
        public string selectedValue
        {
            get
            {
                // Reads through selectedIndex, so a spinner caught between options reports the
                // nearest one.
                return currentOptionDefs[selectedIndex].value;
            }
            set
            {
                // Throws ArgumentException before redrawing if no option has this value; with
                // duplicate values the first match wins.
                DoSetSelectedValue(value);
                UpdateDisplay();
            }
        }

        public void Awake()
        {
            // This must come before UpdateDisplay, because UpdateDisplay moves the container away
            // from this point.
            optionContainerOrigin = optionContainer.localPosition;
            DoRefreshOptions();
            CreateContainerChildren();
            UpdateDisplay();
        }

        /// Advance to the next option
        public void NextOption()
        {
            if (!interactable)
            {
                return;
            }

            int nextIndex = WrapOptionIndex(selectedIndex + 1);
            // Lands 0.4 short of the target, so Update's recentring animates the last stretch. The
            // position is chosen near zero, not near the current position.
            spinnerPosition = OptionIndexToPosition(nextIndex, -0.4f);
            UpdateDisplay();
        }

        /// Return to the previous option
        public void PreviousOption()
        {
            if (!interactable)
            {
                return;
            }

            int nextIndex = WrapOptionIndex(selectedIndex - 1);
            // Mirrors NextOption, approaching the target from the other side.
            spinnerPosition = OptionIndexToPosition(nextIndex, 0.4f);
            UpdateDisplay();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!interactable)
            {
                return;
            }

            if (drag == null)
            {
                // EventSystem gives mouse buttons negative pointer ids; those map to null, so the
                // mouse position is read instead of a touch.
                int? touchId = eventData.pointerId >= 0 ? eventData.pointerId : default(int?);
                // Only the first press starts a drag; further presses are ignored until it ends.
                drag = new Drag(touchId, PointerPosition(touchId), spinnerPosition);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (drag != null)
            {
                if (throwable && interactable)
                {
                    // Pointer speed divided by the template's on-screen size converts pixels per
                    // second into options per second.
                    spinnerSpeed = RelevantAxis(drag.pointerVelocity) / RelevantAxis(UnscaledSize(optionTemplate));
                }
                // Any pointer-up ends the drag, whichever pointer raised it.
                drag = null;
            }
        }

        public void OnScroll(PointerEventData eventData)
        {
            if (!interactable)
            {
                return;
            }

            // One wheel notch (delta 1) moves half an option, and Update's recentring then settles
            // it.
            spinnerPosition += RelevantAxis(eventData.scrollDelta) * MOUSEWHEEL_SPEED;
            UpdateDisplay();
        }

        public void Update()
        {
            if (drag != null)
            {
                if (interactable)
                {
                    Vector2 pointerPosition = PointerPosition(drag.touchId);
                    // Velocity is computed before pointerPrevious is overwritten, because the
                    // mouse fallback in DragVelocity measures from the previous position.
                    drag.pointerVelocity = DragVelocity(drag);
                    drag.pointerPrevious = pointerPosition;
                    Vector2 delta = pointerPosition - drag.pointerStart;
                    // Position is rebuilt from the drag's start values each frame, not
                    // accumulated, so per-frame rounding cannot drift. For example, a 60-pixel
                    // drag on a 40-pixel template moves 1.5 options.
                    spinnerPosition = drag.spinnerStart + (RelevantAxis(delta) / RelevantAxis(UnscaledSize(optionTemplate)));
                    UpdateDisplay();
                }
            }
            else if (throwable && Mathf.Abs(spinnerSpeed) > 0.15f)
            {
                // Frame-rate-independent exponential decay: with coefficient 0.01, speed drops to
                // 1% after one second. Below 0.15 options per second, coasting stops and
                // recentring takes over.
                spinnerSpeed *= Mathf.Pow(frictionCoefficient, Time.deltaTime);
                spinnerPosition += spinnerSpeed * Time.deltaTime;
                UpdateDisplay();
            }
            else
            {
                float[] indexAndOffset = PositionToOptionIndexAndOffset(spinnerPosition);
                if (Mathf.Abs(indexAndOffset[1]) > 0.01f)
                {
                    // The target is the nearest option's position, computed relative to the
                    // current position so it stays on the same turn. The position moves toward it
                    // at recentreSpeed options per second until the offset is within 0.01.
                    spinnerPosition = Mathf.MoveTowards(spinnerPosition, OptionIndexToPosition((int)indexAndOffset[0], 0, spinnerPosition), recentreSpeed * Time.deltaTime);
                    UpdateDisplay();
                }
            }
        }

        /// Reload options from optionDefs
        public void RefreshOptions()
        {
            // Resets the selection to the first option.
            DoRefreshOptions();
            UpdateDisplay();
        }

        /// <summary>
        /// label is what is displayed; value is what selectedValue reads and matches. Being
        /// Serializable lets the inspector edit optionDefs.
        /// </summary>
        [System.Serializable]
        public class OptionDef
        {
            public string label;
            public string value;
        }

        /// <summary>
        /// pointerStart and spinnerStart stay fixed from the press; pointerPrevious and
        /// pointerVelocity are rewritten every frame by Update.
        /// </summary>
        private class Drag
        {
            public readonly int? touchId;
            public readonly Vector2 pointerStart;
            public readonly float spinnerStart;
            public Vector2 pointerPrevious;
            public Vector2 pointerVelocity;

            public Drag(int? touchId, Vector2 pointerStart, float spinnerStart)
            {
                this.touchId = touchId;
                this.pointerStart = pointerStart;
                this.spinnerStart = spinnerStart;
                pointerPrevious = pointerStart;
                pointerVelocity = Vector2.zero;
            }

            public override string ToString()
            {
                return string.Format("Drag(touchId={0},pointerStart={1},spinnerStart={2},pointerPrevious={3},pointerVelocity={4})",
                    touchId, pointerStart, spinnerStart, pointerPrevious, pointerVelocity);
            }
        }

        private Touch? FindTouch(int touchId)
        {
            // Returns the touch whose fingerId matches, or null when that finger is not down this
            // frame.
            foreach (Touch i in Input.touches)
            {
                if (i.fingerId == touchId)
                {
                    return i;
                }
            }
            return default(Touch?);
        }

        private Vector2 DragVelocity(Drag drag)
        {
            if (drag.touchId.HasValue)
            {
                Touch? touchNullable = FindTouch(drag.touchId.Value);
                if (touchNullable.HasValue)
                {
                    Touch touch = touchNullable.Value;
                    if (touch.deltaTime > 0)
                    {
                        // Uses the touch's own frame delta when the finger is found and deltaTime
                        // is positive.
                        return touch.deltaPosition / touch.deltaTime;
                    }
                }
            }
            // In every other case, the speed comes from the mouse position change since
            // pointerPrevious.
            return ((Vector2)Input.mousePosition - drag.pointerPrevious) / Time.deltaTime;
        }

        private Vector2 PointerPosition(int? touchId)
        {
            // For a touch id, .Value throws InvalidOperationException if that finger is no longer
            // in Input.touches.
            return (touchId.HasValue ? FindTouch(touchId.Value).Value.position : (Vector2)Input.mousePosition);
        }

        private void DoSetSelectedIndex(int index)
        {
            if (index < 0 || index >= currentOptionDefs.Count)
            {
                throw new ArgumentException(string.Format("Invalid index: {0}", index));
            }
            // Places the position for this index nearest zero.
            spinnerPosition = OptionIndexToPosition(index);
        }

        private void DoSetSelectedValue(string value)
        {
            for (int index = 0; index < currentOptionDefs.Count; index++)
            {
                if (currentOptionDefs[index].value == value)
                {
                    spinnerPosition = OptionIndexToPosition(index);
                    return;
                }
            }
            throw new ArgumentException(string.Format("Invalid value: {0}", value));
        }

        private void DoRefreshOptions()
        {
            // An empty list gets one placeholder whose value is an empty string, so the modulo in
            // WrapOptionIndex never divides by zero.
            currentOptionDefs = new List<OptionDef>(optionDefs);

            if (currentOptionDefs.Count == 0)
            {
                currentOptionDefs.Add(new OptionDef { label = I18n._("lbl", "No options", false), value = string.Empty });
            }

            spinnerPosition = OptionIndexToPosition(0);
        }

        private void UpdateDisplay()
        {
            // Set label contents given the current position
            int index = selectedIndex;
            TextMeshProUGUI[] modifiedTextFields = new TextMeshProUGUI[displayRefs.Count];
            int fieldNumber = 0;
            foreach (KeyValuePair<int, TextWrapper> kvp in displayRefs)
            {
                // Each label shows the option its key away from the selection. For example, with 5
                // labels, 3 options and option 0 selected, keys -2 to 2 show options 1, 2, 0, 1,
                // 2.
                kvp.Value.text = currentOptionDefs[WrapOptionIndex(index + kvp.Key)].label;
                modifiedTextFields[fieldNumber] = kvp.Value.GetComponent<TextMeshProUGUI>();
                fieldNumber++;
            }

            // Position container to give subpixel translation
            float offset = PositionToOptionOffset(spinnerPosition);
            // The offset scales the template's own size; for example, 0.25 of a 40-unit-tall
            // option moves the container 10 units.
            optionContainer.localPosition = optionContainerOrigin + offset * RelevantAxisVec(optionTemplate.sizeDelta);

            // Properly render arabic strings
            foreach (TextMeshProUGUI textField in modifiedTextFields)
            {
                // Set after all texts are assigned, so each flag matches the label just written.
                textField.isRightToLeftText = I18n.IsArabicString(textField.text);
            }
        }

        // Clone the template to create the labels, and record a bunch of views of it for updateDisplay
        private void CreateContainerChildren()
        {
            // Clear old children
            foreach (Transform child in optionContainer)
            {
                // Destroy takes effect at the end of the frame.
                Destroy(child.gameObject);
            }

            // Work out how many labels need to be displayed
            int viewCount = Mathf.CeilToInt(RelevantAxis(viewport.sizeDelta) / RelevantAxis(optionTemplate.sizeDelta)) + 1;
            // Forces an odd count so the selected label sits at the centre. For example, a
            // 100-unit viewport with 40-unit options gives ceil(2.5)+1 = 4, raised to 5, so
            // viewOffset is 2.
            viewCount += 1 - (viewCount % 2);
            int viewOffset = viewCount / 2;

            // Create each label
            displayRefs.Clear();
            for (int view = 0; view < viewCount; view++)
            {
                RectTransform label = Instantiate<RectTransform>(optionTemplate, optionContainer);
                // Clones are activated, so the template itself can be left inactive.
                label.gameObject.SetActive(true);
                displayRefs[view-viewOffset] = label.GetComponentInChildren<TextWrapper>();
            }
        }

        private int WrapOptionIndex(int index)
        {
            int optionsCount = currentOptionDefs.Count;
            if (index < 0)
            {
                // Adjust negative indexes to bring them into positive range
                index += Mathf.CeilToInt((float)index / (float)optionsCount * -1) * optionsCount;
            }
            // Expects the index to be positive
            return index % optionsCount;
        }

        // Decompose a position into an option index (closest option to position) and
        // an offset from that option, in the range -0.5 <= offset <= 0.5
        private float[] PositionToOptionIndexAndOffset(float position)
        {
            // Mathf.Round sends an exact .5 to the even integer. For example, 2.7 becomes index 3
            // with offset -0.3.
            float baseIndex = Mathf.Round(position);
            float offset = position - baseIndex;
            if (ratcheted)
            {
                // With ratcheting, the offset is remapped through the 0 to 1 range and shifted
                // back to -0.5 to 0.5. This changes only the visual offset and the recentring
                // threshold, not which option is selected.
                offset = LerpUtils.CubicOutIn(offset + 0.5f) - 0.5f;
            }
            float wrappedBaseIndex = WrapOptionIndex((int)baseIndex);
            return new[] { wrappedBaseIndex, offset };
        }

        private int PositionToOptionIndex(float position)
        {
            // Runs the full decomposition, including the ratchet curve, even though only the index
            // is used.
            return (int)PositionToOptionIndexAndOffset(position)[0];
        }

        private float PositionToOptionOffset(float position)
        {
            return PositionToOptionIndexAndOffset(position)[1];
        }

        // Calculate the closest possible position to a given reference position that contains the index of target
        private float OptionIndexToPosition(int index, float offset = 0, float closestTo = 0)
        {
            float[] referenceIndexAndOffset = PositionToOptionIndexAndOffset(closestTo);
            float indexOffset = MathUtils.ModularOffset(referenceIndexAndOffset[0], index, currentOptionDefs.Count);
            // The result is the reference position's option centre plus the modular distance to
            // index, plus the requested offset. With the default closestTo of 0, it reduces to
            // ModularOffset(0, index, count) + offset.
            return closestTo - referenceIndexAndOffset[1] + indexOffset + offset;
        }

        /// Return the specified axis of vector, depending on the setting of horizontal
        private float RelevantAxis(Vector2 vector)
        {
            return horizontal ? vector.x : vector.y;
        }

        /// Generate a version of vector that has the non-relevent axis set to zero
        private Vector2 RelevantAxisVec(Vector2 vector)
        {
            return horizontal ? new Vector2(vector.x, 0) : new Vector2(0, vector.y);
        }

        /// Get the size of a RectTransform in world scale, ignoring any scaling from canvas controllers
        private Vector2 UnscaledSize(RectTransform rectTransform)
        {
            Vector3[] worldCorners = new Vector3[4];
            rectTransform.GetWorldCorners(worldCorners);
            // GetWorldCorners orders the corners bottom-left, top-left, top-right, bottom-right,
            // so corners 2 and 0 give the width and corners 1 and 0 give the height.
            return new Vector2(Mathf.Abs(worldCorners[2].x - worldCorners[0].x), Mathf.Abs(worldCorners[1].y - worldCorners[0].y));
        }
    }
}
