namespace RhinoToFOVEA.Utility.FOVEA
{
    public enum FOVEAConvertorType
    {
        /// <summary>
        /// Only GLB_TO_RPC is requested; the command passes its name as the convertorType.
        /// </summary>
        GLB_TO_RPC,
        GLTF_TO_RPC,
        FBX_TO_RPC
    }
}
