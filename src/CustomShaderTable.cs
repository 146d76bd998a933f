/*
 * Holds a fixed lookup from builtin Standard shader variant names to character-specific
 * replacement shader names. Each value is its key with the "Fuse/Builtin/" prefix swapped for
 * "GPCharacterCustom_", so "Fuse/Builtin/Standard_EMISSION" maps to
 * "GPCharacterCustom_Standard_EMISSION". The table holds no logic, and a variant missing from it
 * has no replacement. The dictionary reference is readonly, but its entries could still be changed
 * at runtime.
 */
using System.Collections.Generic;

/// <summary>
/// カスタムシェーダテーブル（シェーダ名で定義してるので削らないでね）
/// </summary>
public static class CustomShaderTable
{
    /// <summary>
    /// Keys use the default ordinal, case-sensitive string comparison, so a lookup must match a
    /// name exactly. The keyword suffixes in every key are in alphabetical order, such as
    /// ALPHATEST_ON before EMISSION before METALLICGLOSSMAP. A name with the same keywords in
    /// another order, or a keyword combination not listed here, finds no entry. The indexer throws
    /// KeyNotFoundException on a miss, while TryGetValue returns false, so callers decide how
    /// unmapped shaders are handled.
    /// </summary>
    public static readonly Dictionary<string, string>
    STANDARD_TO_GP_CHARACTER_SHADER_NAMES = new Dictionary<string, string>()
    {
// キャラクタ専用Standardシェーダ
{"Fuse/Builtin/Standard", "GPCharacterCustom_Standard"},
{"Fuse/Builtin/Standard_ALPHAPREMULTIPLY_ON", "GPCharacterCustom_Standard_ALPHAPREMULTIPLY_ON"},
{"Fuse/Builtin/Standard_ALPHAPREMULTIPLY_ON_EMISSION", "GPCharacterCustom_Standard_ALPHAPREMULTIPLY_ON_EMISSION"},
{"Fuse/Builtin/Standard_ALPHAPREMULTIPLY_ON_EMISSION_GLOSSYREFLECTIONS_OFF_SPECULARHIGHLIGHTS_OFF", "GPCharacterCustom_Standard_ALPHAPREMULTIPLY_ON_EMISSION_GLOSSYREFLECTIONS_OFF_SPECULARHIGHLIGHTS_OFF"},
{"Fuse/Builtin/Standard_ALPHAPREMULTIPLY_ON_EMISSION_METALLICGLOSSMAP", "GPCharacterCustom_Standard_ALPHAPREMULTIPLY_ON_EMISSION_METALLICGLOSSMAP"},
{"Fuse/Builtin/Standard_ALPHATEST_ON_DETAIL_MULX2_EMISSION", "GPCharacterCustom_Standard_ALPHATEST_ON_DETAIL_MULX2_EMISSION"},
{"Fuse/Builtin/Standard_ALPHATEST_ON_EMISSION", "GPCharacterCustom_Standard_ALPHATEST_ON_EMISSION"},
{"Fuse/Builtin/Standard_ALPHATEST_ON_EMISSION_GLOSSYREFLECTIONS_OFF_SPECULARHIGHLIGHTS_OFF", "GPCharacterCustom_Standard_ALPHATEST_ON_EMISSION_GLOSSYREFLECTIONS_OFF_SPECULARHIGHLIGHTS_OFF"},
{"Fuse/Builtin/Standard_ALPHATEST_ON_EMISSION_METALLICGLOSSMAP_NORMALMAP", "GPCharacterCustom_Standard_ALPHATEST_ON_EMISSION_METALLICGLOSSMAP_NORMALMAP"},
{"Fuse/Builtin/Standard_DETAIL_MULX2_EMISSION", "GPCharacterCustom_Standard_DETAIL_MULX2_EMISSION"},
{"Fuse/Builtin/Standard_DETAIL_MULX2_EMISSION_METALLICGLOSSMAP", "GPCharacterCustom_Standard_DETAIL_MULX2_EMISSION_METALLICGLOSSMAP"},
{"Fuse/Builtin/Standard_DETAIL_MULX2_EMISSION_METALLICGLOSSMAP_NORMALMAP", "GPCharacterCustom_Standard_DETAIL_MULX2_EMISSION_METALLICGLOSSMAP_NORMALMAP"},
{"Fuse/Builtin/Standard_EMISSION", "GPCharacterCustom_Standard_EMISSION"},
{"Fuse/Builtin/Standard_EMISSION_GLOSSYREFLECTIONS_OFF", "GPCharacterCustom_Standard_EMISSION_GLOSSYREFLECTIONS_OFF"},
{"Fuse/Builtin/Standard_EMISSION_GLOSSYREFLECTIONS_OFF_METALLICGLOSSMAP_NORMALMAP", "GPCharacterCustom_Standard_EMISSION_GLOSSYREFLECTIONS_OFF_METALLICGLOSSMAP_NORMALMAP"},
{"Fuse/Builtin/Standard_EMISSION_GLOSSYREFLECTIONS_OFF_METALLICGLOSSMAP_NORMALMAP_SPECULARHIGHLIGHTS_OFF", "GPCharacterCustom_Standard_EMISSION_GLOSSYREFLECTIONS_OFF_METALLICGLOSSMAP_NORMALMAP_SPECULARHIGHLIGHTS_OFF"},
{"Fuse/Builtin/Standard_EMISSION_GLOSSYREFLECTIONS_OFF_NORMALMAP_SPECULARHIGHLIGHTS_OFF", "GPCharacterCustom_Standard_EMISSION_GLOSSYREFLECTIONS_OFF_NORMALMAP_SPECULARHIGHLIGHTS_OFF"},
{"Fuse/Builtin/Standard_EMISSION_GLOSSYREFLECTIONS_OFF_SPECULARHIGHLIGHTS_OFF", "GPCharacterCustom_Standard_EMISSION_GLOSSYREFLECTIONS_OFF_SPECULARHIGHLIGHTS_OFF"},
{"Fuse/Builtin/Standard_EMISSION_METALLICGLOSSMAP", "GPCharacterCustom_Standard_EMISSION_METALLICGLOSSMAP"},
{"Fuse/Builtin/Standard_EMISSION_METALLICGLOSSMAP_NORMALMAP", "GPCharacterCustom_Standard_EMISSION_METALLICGLOSSMAP_NORMALMAP"},
{"Fuse/Builtin/Standard_EMISSION_NORMALMAP", "GPCharacterCustom_Standard_EMISSION_NORMALMAP"},
{"Fuse/Builtin/Standard_EMISSION_NORMALMAP_SPECGLOSSMAP", "GPCharacterCustom_Standard_EMISSION_NORMALMAP_SPECGLOSSMAP"},
{"Fuse/Builtin/Standard_METALLICGLOSSMAP", "GPCharacterCustom_Standard_METALLICGLOSSMAP"},
{"Fuse/Builtin/Standard_METALLICGLOSSMAP_NORMALMAP", "GPCharacterCustom_Standard_METALLICGLOSSMAP_NORMALMAP"},
{"Fuse/Builtin/Standard_NORMALMAP", "GPCharacterCustom_Standard_NORMALMAP"}
    };
}
