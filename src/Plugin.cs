/*
 * The BepInEx entry point. Awake resolves the plugin folder, loads the settings, loads the model
 * and icon, and then installs the hooks. Any exception stops the remaining steps and is logged as
 * an error. Settings live in a static name-to-float table that other classes read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx;
using UnityEngine;

namespace Karateci
{
    [BepInPlugin(GUID, "GiantHoca", VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        public const string GUID = "com.example.gianthoca";
        public const string VERSION = "2.0.0";

        public static string Dir;
        /// <summary>
        /// Declared with new, so it hides the inherited BaseUnityPlugin.Config. Every value is a
        /// float, and callers cast it as needed; Hooks.Comfort truncates DonKonforBonusu to int.
        /// </summary>
        public static new Dictionary<string, float> Config = new Dictionary<string, float>
        {
            { "CanCarpaniTrolle", 1.5f },
            { "DusmeSansiYuzde", 100f },
            { "DogalDogmaSansiYuzde", 12f },
            { "DogalDogmaAraligiSn", 450f },
            { "DogalMaksSayi", 1f },
            { "BaskinAktif", 1f },
            { "BaskinMaksSayi", 2f },
            { "DonEkstraZirh", 10f },
            { "DonHizBonusu", 0.15f },
            { "DonKonforBonusu", 3f },
            { "TrolleGoreBoyOrani", 1.35f },
        };

        void Awake()
        {
            try
            {
                // Dir has to be set first because LoadConfig falls back to it.
                Dir = Path.GetDirectoryName(typeof(Plugin).Assembly.Location);
                LoadConfig();
                ModelData.Load(Path.Combine(Dir, "karateci.bin"));
                Builder.Icon = ModelData.LoadIcon(Path.Combine(Dir, "donmuratti_icon.bin"));
                Hooks.Install();
                Log("GiantHoca " + VERSION + " yüklendi.");
            }
            catch (Exception e) { Debug.LogError("[Karateci] Yüklenemedi: " + e); }
        }

        private static void LoadConfig()
        {
            string cfgPath;
            // If Paths.ConfigPath throws, the file sits next to the plugin assembly.
            try { cfgPath = Path.Combine(Paths.ConfigPath, GUID + ".cfg"); }
            catch { cfgPath = Path.Combine(Dir, GUID + ".cfg"); }              // Paths çözülemezse güvenli varsayılan
            if (File.Exists(cfgPath))
            {
                foreach (var line in File.ReadAllLines(cfgPath))
                {
                    string s = line.Trim();
                    if (s.Length == 0 || s.StartsWith("#")) continue;
                    // Lines with more than one '=', unknown keys and unparsable values are
                    // skipped. A comma also works as the decimal mark, so "DonHizBonusu = 0,2"
                    // sets 0.2.
                    string[] kv = s.Split('=');
                    float v;
                    if (kv.Length == 2 && Config.ContainsKey(kv[0].Trim())
                        && float.TryParse(kv[1].Trim().Replace(',', '.'), NumberStyles.Float,
                                          CultureInfo.InvariantCulture, out v))
                        Config[kv[0].Trim()] = v;
                }
            }
            // The file is rewritten on every start with all known keys and their current values.
            // Missing keys gain their defaults, and extra lines and comments are dropped. A failed
            // write is ignored.
            var lines = new List<string> { "# GiantHoca ayarları (değiştir, oyunu yeniden başlat)" };
            foreach (var kv in Config) lines.Add(kv.Key + " = " + kv.Value.ToString(CultureInfo.InvariantCulture));
            try { File.WriteAllLines(cfgPath, lines.ToArray()); } catch { }
        }

        public static void Log(string s) { Debug.Log("[Karateci] " + s); }
        public static void Warn(string s) { Debug.LogWarning("[Karateci] " + s); }
    }
}
