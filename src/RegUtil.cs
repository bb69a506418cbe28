/*
 * Reads string path values from the current user's registry hive and returns an empty string on a
 * missing key or value, a non-string kind, or any exception. GetRegistryPathValueAnyView tries the
 * 64-bit view first and falls back to the 32-bit view.
 */
using Microsoft.Win32;
using System;

public static class RegUtil
{
    public static string GetRegistryPathValue(
    string subKey,
    string valueName,
    bool expandEnvVars = true,
    RegistryView view = RegistryView.Default)
    {
        try
        {
            using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, view);
            using var rk = baseKey.OpenSubKey(subKey, writable: false);
            if (rk == null) return "";

            // The value is read unexpanded, so expansion happens only when the stored kind is
            // ExpandString and expandEnvVars is true.
            object raw = rk.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
            if (raw == null) return "";

            var kind = rk.GetValueKind(valueName);
            if (kind != RegistryValueKind.String && kind != RegistryValueKind.ExpandString)
                return "";

            string path = raw.ToString();
            if (path == null) return "";

            if (expandEnvVars && kind == RegistryValueKind.ExpandString)
                path = Environment.ExpandEnvironmentVariables(path);

            return path;
        }
        catch
        {
            return "";
        }
    }
    public static string GetRegistryPathValueAnyView(
    string subKey,
    string valueName,
    bool expandEnvVars = true)
    {
        string p = GetRegistryPathValue(subKey, valueName, expandEnvVars, RegistryView.Registry64);
        // An empty result from the 64-bit view counts as missing, so the 32-bit view is then
        // consulted.
        if (!string.IsNullOrEmpty(p)) return p;
        return GetRegistryPathValue(subKey, valueName, expandEnvVars, RegistryView.Registry32);
    }

}
