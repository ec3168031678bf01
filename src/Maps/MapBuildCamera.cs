using System;
using UnityEngine;

namespace RedRisingCards.Maps
{
    /// <summary>Provides a stand-in main camera while a map is built outside a running game,
    /// and removes it again afterwards.</summary>
    internal static class MapBuildCamera
    {
        internal static T Run<T>(Func<T> build)
        {
            GameObject stub = null;
            MainCam prior = MainCam.instance;
            try
            {
                if (MainCam.instance == null || MainCam.instance.cam == null)
                {
                    stub = new GameObject("dalvovik-mapbuild-cam") { hideFlags = HideFlags.HideAndDontSave };
                    stub.SetActive(false);  // Awake (the registration) never runs on an inactive object
                    MainCam mc = stub.AddComponent<MainCam>();
                    mc.cam = stub.AddComponent<Camera>();
                    MainCam.instance = mc;
                }
                return build();
            }
            finally
            {
                // Only a camera this method created is removed, and the earlier instance is put
                // back.
                if (stub != null)
                {
                    MainCam.instance = prior;
                    UnityEngine.Object.DestroyImmediate(stub);
                }
            }
        }
    }
}
