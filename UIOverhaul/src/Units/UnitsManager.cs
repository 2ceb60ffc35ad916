/*
 * Holds the app-wide choice between metric and imperial display units and formats or converts
 * metre-based values for the UI. The choice is loaded from PlayerPrefs in Awake, saved again
 * whenever SetSystem changes it, and announced through OnUnitsChanged. The static helpers read it
 * through Instance, which creates a host object on first use if none exists. Values stay in metres
 * and square metres and are converted only when shown or read back.
 */
using System;
using UnityEngine;

namespace UIOverhaul.Units
{
    public class UnitsManager : MonoBehaviour
    {
        private static UnitsManager _instance;

        private const string PrefKey = "UnitSystem";

        private UnitSystem _current;

        private const float MetersToFeet      = 3.28084f;
        private const float SqMetersToSqFeet  = 10.7639f;
        private const float MetersToCm        = 100f;
        private const float MetersToInches    = 39.3701f;

        /// <summary>
        /// AddComponent runs Awake at once, which registers the instance, loads the saved unit
        /// system and keeps the object across scene loads.
        /// </summary>
        public static UnitsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[UnitsManager]");
                    _instance = go.AddComponent<UnitsManager>();
                }
                return _instance;
            }
        }

        private void Awake()
        {
            // A second copy, such as one placed in a later scene, destroys its own object so that
            // a single instance holds the state.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;
            DontDestroyOnLoad(gameObject);

            // With no saved key the default is Metric, and the stored int is cast straight back to
            // the enum.
            _current = (UnitSystem)PlayerPrefs.GetInt(PrefKey, (int)UnitSystem.Metric);
        }

        public UnitSystem Current => _current;

        public event Action<UnitSystem> OnUnitsChanged;

        public void SetSystem(UnitSystem system)
        {
            // Returning early on an unchanged value avoids a PlayerPrefs write and a redundant
            // OnUnitsChanged event.
            if (_current == system)
                return;

            _current = system;
            PlayerPrefs.SetInt(PrefKey, (int)system);
            PlayerPrefs.Save();
            OnUnitsChanged?.Invoke(_current);
        }

        public void Toggle()
        {
            SetSystem(_current == UnitSystem.Metric ? UnitSystem.Imperial : UnitSystem.Metric);
        }

        /// <summary>
        /// For example, 2 m shows as "2.0 m" in metric or as "6.6 ft" in imperial (2 × 3.28084 =
        /// 6.56).
        /// </summary>
        public static string FormatLength(float meters)
        {
            if (Instance._current == UnitSystem.Imperial)
                return $"{meters * MetersToFeet:F1} ft";
            return $"{meters:F1} m";
        }

        public static string FormatLengthF2(float meters)
        {
            if (Instance._current == UnitSystem.Imperial)
                return $"{meters * MetersToFeet:F2} ft";
            return $"{meters:F2} m";
        }

        public static string FormatArea(float squareMeters)
        {
            if (Instance._current == UnitSystem.Imperial)
                return $"{squareMeters * SqMetersToSqFeet:F1} ft²";
            return $"{squareMeters:F1} m²";
        }

        /// <summary>
        /// Short measurements use whole centimetres or inches, so 0.25 m shows as "25 cm" or as "10
        /// in" (0.25 × 39.3701 = 9.84, rounded by F0).
        /// </summary>
        public static string FormatSegment(float meters)
        {
            if (Instance._current == UnitSystem.Imperial)
                return $"{meters * MetersToInches:F0} in";
            return $"{meters * MetersToCm:F0} cm";
        }

        public static string FormatRawLength(float meters)
        {
            if (Instance._current == UnitSystem.Imperial)
                return $"{meters * MetersToFeet:F1} ft";
            return $"{meters:F1} m";
        }

        public static string FormatRawArea(float sqMeters)
        {
            if (Instance._current == UnitSystem.Imperial)
                return $"{sqMeters * SqMetersToSqFeet:F1} ft²";
            return $"{sqMeters:F1} m²";
        }

        public static string AreaUnitLabel
        {
            get
            {
                return Instance._current == UnitSystem.Imperial ? "ft²" : "m²";
            }
        }

        public static string LengthUnit
        {
            get
            {
                return Instance._current == UnitSystem.Imperial ? "ft" : "m";
            }
        }

        /// <summary>
        /// Omits the unit so the number can be paired with AreaUnitLabel.
        /// </summary>
        public static string FormatAreaValue(float squareMeters)
        {
            if (Instance._current == UnitSystem.Imperial)
                return $"{squareMeters * SqMetersToSqFeet:F1}";
            return $"{squareMeters:F1}";
        }

        public static string FormatLengthValue(float meters)
        {
            if (Instance._current == UnitSystem.Imperial)
                return $"{meters * MetersToFeet:F1}";
            return $"{meters:F1}";
        }

        /// <summary>
        /// Inverse of SquareMetersToDisplay: in imperial, an entry of 100 becomes 100 / 10.7639 ≈
        /// 9.29 m², and metric values pass through unchanged.
        /// </summary>
        public static float ParseAreaToSquareMeters(float displayValue)
        {
            if (Instance._current == UnitSystem.Imperial)
                return displayValue / SqMetersToSqFeet;
            return displayValue;
        }

        public static float SquareMetersToDisplay(float squareMeters)
        {
            if (Instance._current == UnitSystem.Imperial)
                return squareMeters * SqMetersToSqFeet;
            return squareMeters;
        }
    }
}
