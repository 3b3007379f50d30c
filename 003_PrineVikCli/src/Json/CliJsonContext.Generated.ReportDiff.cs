/*
 * Describes the JSON shape of report diff blocks and report diff lines to System.Text.Json, as
 * part of the CliJsonContext resolver. Each type gets three pieces that work together. The
 * PropInit methods list property metadata used for reads and for the metadata-driven write path.
 * The CtorParamInit methods list constructor parameters, because every property setter throws and
 * objects can only be rebuilt through the constructor. The SerializeHandler methods write JSON
 * directly, leaving out null members. Create_ReportDiffLine ties the line pieces into one
 * JsonTypeInfo, unless the options already supply a custom converter for that type.
 */
#nullable disable annotations

namespace PrineVik.Cli.Json;

using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using PrineVik.Cli;
using global::PrineVik.Cli.Json;
using global::PrineVik.Core.Diff;
using global::PrineVik.Core.Reporting;

public sealed partial class CliJsonContext
{
    /// <summary>
    /// Builds the property metadata for ReportDiffBlock: Caption in slot 0 and Lines in slot 1.
    /// Each entry pairs a getter lambda with a setter that throws. Reading JSON therefore relies on
    /// ReportDiffBlockCtorParamInit, whose parameter names line up with these property names.
    /// </summary>
    private static JsonPropertyInfo[] ReportDiffBlockPropInit(JsonSerializerOptions options)
    {
        // The size must equal the number of entries filled below. A third property would need both
        // a larger array and a new info entry.
        var properties = new JsonPropertyInfo[2];
        // Caption is read by casting the boxed object to ReportDiffBlock. Its setter throws
        // InvalidOperationException because the property is init-only, so the value can only
        // arrive through the constructor's Caption parameter.
        JsonPropertyInfoValues<string> info0 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::PrineVik.Core.Reporting.ReportDiffBlock),
            Converter = null,
            Getter = static obj => ((global::PrineVik.Core.Reporting.ReportDiffBlock)obj).Caption,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Caption",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::PrineVik.Core.Reporting.ReportDiffBlock).GetProperty("Caption", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Binds the Caption description to these options, so the naming policy and converters in
        // those options apply to it.
        properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
        // Lines is typed as IReadOnlyList of ReportDiffLine. Its element metadata comes from the
        // ReportDiffLine type info this context resolves, which Create_ReportDiffLine builds.
        JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportDiffLine>> info1 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::PrineVik.Core.Reporting.ReportDiffBlock),
            Converter = null,
            Getter = static obj => ((global::PrineVik.Core.Reporting.ReportDiffBlock)obj).Lines,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Lines",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::PrineVik.Core.Reporting.ReportDiffBlock).GetProperty("Lines", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportDiffLine>), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[1] = JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportDiffLine>>(options, info1);
        // Marks Lines as non-nullable for both get and set, unlike Caption. When the options
        // respect nullable annotations, a null Lines is rejected on write and on read. Caption
        // gets no such flags, so a null caption stays allowed.
        properties[1].IsGetNullable = false;
        properties[1].IsSetNullable = false;
        return properties;
    }

    /// <summary>
    /// Fast-path writer for a ReportDiffBlock. It writes properties by hand instead of walking the
    /// metadata built above, and it writes them under the names held in the PropName_ members.
    /// </summary>
    private void ReportDiffBlockSerializeHandler(Utf8JsonWriter writer, global::PrineVik.Core.Reporting.ReportDiffBlock? value)
    {
        // A null block becomes the JSON literal null instead of an object, so a null list element
        // still keeps its place in the array.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();

        // Caption is copied to a local so the getter runs once for both the null test and the
        // write.
        string? __value_Caption = value.Caption;
        // A null caption is left out entirely rather than written as null. A block with Caption
        // null and two lines produces an object holding only the lines entry.
        if (__value_Caption != null)
        {
            writer.WriteString(PropName_caption, __value_Caption);
        }

        // Lines is also skipped when null, even though its metadata marks it non-nullable. This
        // path does not enforce that mark.
        global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportDiffLine> __value_Lines = value.Lines;
        if (__value_Lines != null)
        {
            writer.WritePropertyName(PropName_lines);
            // Hands the list to the IReadOnlyList handler of this context, which writes the array
            // of line objects after the property name written just above.
            IReadOnlyListReportDiffLineSerializeHandler(writer, __value_Lines);
        }

        writer.WriteEndObject();
    }

    /// <summary>
    /// Describes the ReportDiffBlock constructor for deserialization. Positions 0 and 1 must match
    /// the constructor's argument order, and the names must match the property names so JSON
    /// members bind to the right argument. Neither parameter has a default value.
    /// </summary>
    private static JsonParameterInfoValues[] ReportDiffBlockCtorParamInit() => new JsonParameterInfoValues[]
    {
        new()
        {
            // Caption accepts null (IsNullable true), while Lines does not. This mirrors the
            // nullability flags set on the property metadata.
            Name = "Caption",
            ParameterType = typeof(string),
            Position = 0,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = true,
        },
        new()
        {
            Name = "Lines",
            ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportDiffLine>),
            Position = 1,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false,
        },
    };

#pragma warning disable IL2026
    /// <summary>
    /// Resolves the JsonTypeInfo for ReportDiffLine. It uses a converter from the options when one
    /// is registered, and otherwise builds object metadata from the constructor, the property list
    /// and the fast-path writer. The IL2026 trim warning is suppressed only around this
    /// declaration.
    /// </summary>
    private JsonTypeInfo<global::PrineVik.Core.Reporting.ReportDiffLine> Create_ReportDiffLine(JsonSerializerOptions options)
#pragma warning restore IL2026
    {
        // If the options register a custom converter for ReportDiffLine, that converter's type
        // info is returned and none of the metadata below is built.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::PrineVik.Core.Reporting.ReportDiffLine>(options, out JsonTypeInfo<global::PrineVik.Core.Reporting.ReportDiffLine> jsonTypeInfo))
        {
            // ObjectCreator is null because there is no parameterless path. Deserialization
            // collects values into an args array ordered as in ReportDiffLineCtorParamInit. Slots
            // 0 to 6 go to the constructor, cast to kind, two nullable ints, two strings and two
            // range lists. Slot 7 is applied afterwards as the Excluded initializer. Reordering
            // constructor parameters breaks these casts.
            JsonObjectInfoValues<global::PrineVik.Core.Reporting.ReportDiffLine> objectInfo = new()
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new global::PrineVik.Core.Reporting.ReportDiffLine((global::PrineVik.Core.Diff.LineChangeKind)args[0], (int?)args[1], (int?)args[2], (string)args[3], (string)args[4], (global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Diff.TextRange>)args[5], (global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Diff.TextRange>)args[6]) { Excluded = (bool)args[7] },
                PropertyMetadataInitializer = _ => ReportDiffLinePropInit(options),
                ConstructorParameterMetadataInitializer = ReportDiffLineCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(global::PrineVik.Core.Reporting.ReportDiffLine).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new[] { typeof(global::PrineVik.Core.Diff.LineChangeKind), typeof(global::System.Nullable<int>), typeof(global::System.Nullable<int>), typeof(string), typeof(string), typeof(global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Diff.TextRange>), typeof(global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Diff.TextRange>) }, null),
                SerializeHandler = this.ReportDiffLineSerializeHandler
            };

            // Builds the type info from the object description. Properties and constructor
            // parameters are supplied through the initializer delegates above rather than computed
            // here.
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
            // Clears number handling for this type, so the options' NumberHandling setting is used
            // for its numeric members.
            jsonTypeInfo.NumberHandling = null;
        }

        // Set on both branches, so even a converter-backed type info reports this context as the
        // resolver that produced it.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Builds the eight property entries for ReportDiffLine, in the same order as the constructor
    /// parameters: Kind, OldLine, NewLine, OldText, NewText, OldRanges, NewRanges, Excluded. Every
    /// setter throws, so values are filled only through ObjectWithParameterizedConstructorCreator.
    /// </summary>
    private static JsonPropertyInfo[] ReportDiffLinePropInit(JsonSerializerOptions options)
    {
        var properties = new JsonPropertyInfo[8];
        // Kind has no converter of its own here. Its format comes from the LineChangeKind type
        // info and any converter the options supply.
        JsonPropertyInfoValues<global::PrineVik.Core.Diff.LineChangeKind> info0 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::PrineVik.Core.Reporting.ReportDiffLine),
            Converter = null,
            Getter = static obj => ((global::PrineVik.Core.Reporting.ReportDiffLine)obj).Kind,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Kind",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::PrineVik.Core.Reporting.ReportDiffLine).GetProperty("Kind", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::PrineVik.Core.Diff.LineChangeKind), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[0] = JsonMetadataServices.CreatePropertyInfo<global::PrineVik.Core.Diff.LineChangeKind>(options, info0);
        // OldLine is a Nullable<int>. Null is a valid value here, so no nullability flags are set
        // on it, and the same goes for NewLine.
        JsonPropertyInfoValues<global::System.Nullable<int>> info1 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::PrineVik.Core.Reporting.ReportDiffLine),
            Converter = null,
            Getter = static obj => ((global::PrineVik.Core.Reporting.ReportDiffLine)obj).OldLine,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "OldLine",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::PrineVik.Core.Reporting.ReportDiffLine).GetProperty("OldLine", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Nullable<int>), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[1] = JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<int>>(options, info1);
        JsonPropertyInfoValues<global::System.Nullable<int>> info2 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::PrineVik.Core.Reporting.ReportDiffLine),
            Converter = null,
            Getter = static obj => ((global::PrineVik.Core.Reporting.ReportDiffLine)obj).NewLine,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "NewLine",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::PrineVik.Core.Reporting.ReportDiffLine).GetProperty("NewLine", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Nullable<int>), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[2] = JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<int>>(options, info2);
        // OldText is init-only like the rest, so this setter only throws. The text is given to the
        // constructor as argument 3.
        JsonPropertyInfoValues<string> info3 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::PrineVik.Core.Reporting.ReportDiffLine),
            Converter = null,
            Getter = static obj => ((global::PrineVik.Core.Reporting.ReportDiffLine)obj).OldText,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "OldText",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::PrineVik.Core.Reporting.ReportDiffLine).GetProperty("OldText", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[3] = JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
        // OldText is non-nullable in both directions. When nullable annotations are respected, a
        // null OldText fails on write and on read. NewText and the two range lists below get the
        // same flags.
        properties[3].IsGetNullable = false;
        properties[3].IsSetNullable = false;
        JsonPropertyInfoValues<string> info4 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::PrineVik.Core.Reporting.ReportDiffLine),
            Converter = null,
            Getter = static obj => ((global::PrineVik.Core.Reporting.ReportDiffLine)obj).NewText,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "NewText",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::PrineVik.Core.Reporting.ReportDiffLine).GetProperty("NewText", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[4] = JsonMetadataServices.CreatePropertyInfo<string>(options, info4);
        properties[4].IsGetNullable = false;
        properties[4].IsSetNullable = false;
        // OldRanges holds TextRange items and goes to constructor argument 5. NewRanges below goes
        // to argument 6.
        JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Diff.TextRange>> info5 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::PrineVik.Core.Reporting.ReportDiffLine),
            Converter = null,
            Getter = static obj => ((global::PrineVik.Core.Reporting.ReportDiffLine)obj).OldRanges,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "OldRanges",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::PrineVik.Core.Reporting.ReportDiffLine).GetProperty("OldRanges", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Diff.TextRange>), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[5] = JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Diff.TextRange>>(options, info5);
        properties[5].IsGetNullable = false;
        properties[5].IsSetNullable = false;
        JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Diff.TextRange>> info6 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::PrineVik.Core.Reporting.ReportDiffLine),
            Converter = null,
            Getter = static obj => ((global::PrineVik.Core.Reporting.ReportDiffLine)obj).NewRanges,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "NewRanges",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::PrineVik.Core.Reporting.ReportDiffLine).GetProperty("NewRanges", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Diff.TextRange>), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[6] = JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Diff.TextRange>>(options, info6);
        properties[6].IsGetNullable = false;
        properties[6].IsSetNullable = false;
        // Excluded is a plain bool with no null case. Unlike the other seven, it is not a
        // constructor argument. It is assigned by object initializer after construction.
        JsonPropertyInfoValues<bool> info7 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::PrineVik.Core.Reporting.ReportDiffLine),
            Converter = null,
            Getter = static obj => ((global::PrineVik.Core.Reporting.ReportDiffLine)obj).Excluded,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Excluded",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::PrineVik.Core.Reporting.ReportDiffLine).GetProperty("Excluded", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[7] = JsonMetadataServices.CreatePropertyInfo<bool>(options, info7);
        return properties;
    }

    /// <summary>
    /// Fast-path writer for one ReportDiffLine. Kind and Excluded are always written. Every
    /// nullable or reference member is written only when it is not null, so the object can hold
    /// anywhere from two to eight members.
    /// </summary>
    private void ReportDiffLineSerializeHandler(Utf8JsonWriter writer, global::PrineVik.Core.Reporting.ReportDiffLine? value)
    {
        // A null line is written as JSON null, so its slot in the enclosing Lines array is kept.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();

        // Kind is always written, and it goes through the LineChangeKind type info of this
        // context. Its JSON form follows whatever converter that type info carries, not a fixed
        // number or name.
        global::PrineVik.Core.Diff.LineChangeKind __value_Kind = value.Kind;
        writer.WritePropertyName(PropName_kind);
        JsonSerializer.Serialize(writer, __value_Kind, this.LineChangeKind);

        // OldLine is left out when null. For example, a line with OldLine null and NewLine 12
        // produces a newLine entry of 12 and no oldLine entry at all.
        global::System.Nullable<int> __value_OldLine = value.OldLine;
        if (__value_OldLine != null)
        {
            writer.WritePropertyName(PropName_oldLine);
            // A value is present here, yet it still goes through the NullableInt32 type info
            // rather than a direct number write, so that type info's converter controls the
            // output.
            JsonSerializer.Serialize(writer, __value_OldLine, this.NullableInt32);
        }

        global::System.Nullable<int> __value_NewLine = value.NewLine;
        if (__value_NewLine != null)
        {
            writer.WritePropertyName(PropName_newLine);
            JsonSerializer.Serialize(writer, __value_NewLine, this.NullableInt32);
        }

        // OldText is skipped when null even though it is declared non-nullable, so this writer
        // never fails on a null text. NewText below behaves the same way.
        string __value_OldText = value.OldText;
        if (__value_OldText != null)
        {
            writer.WriteString(PropName_oldText, __value_OldText);
        }

        string __value_NewText = value.NewText;
        if (__value_NewText != null)
        {
            writer.WriteString(PropName_newText, __value_NewText);
        }

        // Each present range list goes to the IReadOnlyList handler for TextRange, which writes
        // the array after the property name. A null list leaves the property out, while an empty
        // list still writes an empty array.
        global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Diff.TextRange> __value_OldRanges = value.OldRanges;
        if (__value_OldRanges != null)
        {
            writer.WritePropertyName(PropName_oldRanges);
            IReadOnlyListTextRangeSerializeHandler(writer, __value_OldRanges);
        }

        global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Diff.TextRange> __value_NewRanges = value.NewRanges;
        if (__value_NewRanges != null)
        {
            writer.WritePropertyName(PropName_newRanges);
            IReadOnlyListTextRangeSerializeHandler(writer, __value_NewRanges);
        }

        // Excluded is written even when it is false. Readers always find this member, with no
        // fallback needed for the default.
        bool __value_Excluded = value.Excluded;
        writer.WriteBoolean(PropName_excluded, __value_Excluded);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Constructor description for ReportDiffLine. Positions 0 to 6 follow the constructor
    /// signature and set the args array layout that the creator lambda casts from. Entry 7,
    /// Excluded, has IsMemberInitializer set, so its value lands in args[7] and is applied by
    /// object initializer rather than passed to the constructor. It gives no HasDefaultValue, so an
    /// absent Excluded leaves the bool default of false.
    /// </summary>
    private static JsonParameterInfoValues[] ReportDiffLineCtorParamInit() => new JsonParameterInfoValues[]
    {
        new()
        {
            // Kind is non-nullable. The line numbers are the only nullable parameters, while both
            // texts and both range lists are declared non-nullable, matching their property flags.
            Name = "Kind",
            ParameterType = typeof(global::PrineVik.Core.Diff.LineChangeKind),
            Position = 0,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false,
        },
        new()
        {
            Name = "OldLine",
            ParameterType = typeof(global::System.Nullable<int>),
            Position = 1,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = true,
        },
        new()
        {
            Name = "NewLine",
            ParameterType = typeof(global::System.Nullable<int>),
            Position = 2,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = true,
        },
        new()
        {
            Name = "OldText",
            ParameterType = typeof(string),
            Position = 3,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false,
        },
        new()
        {
            Name = "NewText",
            ParameterType = typeof(string),
            Position = 4,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false,
        },
        new()
        {
            Name = "OldRanges",
            ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Diff.TextRange>),
            Position = 5,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false,
        },
        new()
        {
            Name = "NewRanges",
            ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Diff.TextRange>),
            Position = 6,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false,
        },
        new()
        {
            Name = "Excluded",
            ParameterType = typeof(bool),
            Position = 7,
            IsNullable = false,
            IsMemberInitializer = true,
        },
    };

}
