/*
 * Describes the CheckResult and CommandDto reply shapes to System.Text.Json as part of the
 * CliJsonContext serializer context, and exposes cached type info for CompareLibraryResult. For
 * each type, a property initializer describes every public property with a getter that reads the
 * value and a setter that throws. A constructor-parameter table lists the same names in
 * constructor order, so reading JSON has to go through the constructor. Serialize handlers write
 * each object straight to a Utf8JsonWriter in declaration order, skip null reference values, and
 * hand each list to its own list handler on the context. Create_CommandDto joins the initializer,
 * the parameter table and the handler into one JsonTypeInfo.
 */
#nullable disable
#pragma warning disable CS8669
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace PrineVik.Cli.Json;

public sealed partial class CliJsonContext : JsonSerializerContext
{
    /// <summary>
    /// Builds the seven property descriptors for CheckResult, one per public property, each bound
    /// to the serializer options passed in. The serializer uses them for metadata-driven writing
    /// and for matching JSON members to constructor parameters when reading.
    /// </summary>
    private static JsonPropertyInfo[] CheckResultPropInit(JsonSerializerOptions options)
    {
        // Slot i holds the property whose constructor parameter has Position i in
        // CheckResultCtorParamInit: SchemaVersion is 0 and Notes is 6. Keep the two tables in step
        // when a property is added or moved.
        var properties = new JsonPropertyInfo[7];
        // The getter casts the boxed object back to CheckResult, so it only works on CheckResult
        // instances. The setter always throws because the property is init-only, which leaves the
        // constructor as the only way to fill it while deserializing.
        var info0 = new JsonPropertyInfoValues<int>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(CheckResult),
            Converter = null,
            Getter = static obj => ((CheckResult)obj).SchemaVersion,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "SchemaVersion",
            JsonPropertyName = null,
            AttributeProviderFactory = static () =>
            {
                // Looks up the matching public instance property by name, type and no index
                // parameters so its attributes can be read on demand. GetProperty returns null if
                // the signature no longer matches, for example after the property type changes.
                return typeof(CheckResult).GetProperty("SchemaVersion", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, typeof(int), Array.Empty<Type>(), null);
            }
        };
        // CreatePropertyInfo binds the descriptor to these options, so a JsonPropertyInfo built
        // here belongs to this options instance only.
        properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
        var info1 = new JsonPropertyInfoValues<IReadOnlyList<CheckInputDto>>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(CheckResult),
            Converter = null,
            Getter = static obj => ((CheckResult)obj).Inputs,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Inputs",
            JsonPropertyName = null,
            AttributeProviderFactory = static () =>
            {
                return typeof(CheckResult).GetProperty("Inputs", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, typeof(IReadOnlyList<CheckInputDto>), Array.Empty<Type>(), null);
            }
        };
        properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
        // Marks Inputs as a non-nullable reference on both read and write. The serializer can then
        // reject a null value when the options ask it to respect nullable annotations. The int and
        // bool properties need no such flag because they are value types.
        properties[1].IsGetNullable = false;
        properties[1].IsSetNullable = false;
        var info2 = new JsonPropertyInfoValues<int>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(CheckResult),
            Converter = null,
            Getter = static obj => ((CheckResult)obj).FileCount,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "FileCount",
            JsonPropertyName = null,
            AttributeProviderFactory = static () =>
            {
                return typeof(CheckResult).GetProperty("FileCount", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, typeof(int), Array.Empty<Type>(), null);
            }
        };
        properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
        var info3 = new JsonPropertyInfoValues<bool>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(CheckResult),
            Converter = null,
            Getter = static obj => ((CheckResult)obj).Clean,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Clean",
            JsonPropertyName = null,
            AttributeProviderFactory = static () =>
            {
                return typeof(CheckResult).GetProperty("Clean", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, typeof(bool), Array.Empty<Type>(), null);
            }
        };
        properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);
        var info4 = new JsonPropertyInfoValues<int>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(CheckResult),
            Converter = null,
            Getter = static obj => ((CheckResult)obj).FindingCount,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "FindingCount",
            JsonPropertyName = null,
            AttributeProviderFactory = static () =>
            {
                return typeof(CheckResult).GetProperty("FindingCount", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, typeof(int), Array.Empty<Type>(), null);
            }
        };
        properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);
        var info5 = new JsonPropertyInfoValues<IReadOnlyList<CheckFindingDto>>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(CheckResult),
            Converter = null,
            Getter = static obj => ((CheckResult)obj).Findings,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Findings",
            JsonPropertyName = null,
            AttributeProviderFactory = static () =>
            {
                return typeof(CheckResult).GetProperty("Findings", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, typeof(IReadOnlyList<CheckFindingDto>), Array.Empty<Type>(), null);
            }
        };
        properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);
        // Findings and Notes get the same non-nullable marking as Inputs.
        properties[5].IsGetNullable = false;
        properties[5].IsSetNullable = false;
        var info6 = new JsonPropertyInfoValues<IReadOnlyList<SummaryNoteDto>>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(CheckResult),
            Converter = null,
            Getter = static obj => ((CheckResult)obj).Notes,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Notes",
            JsonPropertyName = null,
            AttributeProviderFactory = static () =>
            {
                return typeof(CheckResult).GetProperty("Notes", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, typeof(IReadOnlyList<SummaryNoteDto>), Array.Empty<Type>(), null);
            }
        };
        properties[6] = JsonMetadataServices.CreatePropertyInfo(options, info6);
        properties[6].IsGetNullable = false;
        properties[6].IsSetNullable = false;
        return properties;
    }

    /// <summary>
    /// Writes one CheckResult as a JSON object without going through the per-property metadata.
    /// Member order is SchemaVersion, Inputs, FileCount, Clean, FindingCount, Findings, Notes. A
    /// list property that is null is left out entirely rather than written as JSON null.
    /// </summary>
    private void CheckResultSerializeHandler(Utf8JsonWriter writer, global::PrineVik.Cli.Json.CheckResult value)
    {
        // A null CheckResult becomes the JSON literal null, not an empty object.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        // SchemaVersion is read before Inputs so it can be written first in both branches below,
        // keeping it the first member whether or not Inputs is present.
        var __schemaVersionPropValue = value.SchemaVersion;
        global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.CheckInputDto> __inputsGetterValue;
        // Both branches open the object and write SchemaVersion. They differ only in whether the
        // Inputs member follows. With Inputs null, the object goes straight from SchemaVersion to
        // FileCount.
        if ((__inputsGetterValue = value.Inputs) != null)
        {
            writer.WriteStartObject();
            writer.WriteNumber(PropName_schemaVersion, __schemaVersionPropValue);
            writer.WritePropertyName(PropName_inputs);
            // The list handler writes the array value, so only the property name is written just
            // before it.
            IReadOnlyListCheckInputDtoSerializeHandler(writer, __inputsGetterValue);
        }
        else
        {
            writer.WriteStartObject();
            writer.WriteNumber(PropName_schemaVersion, __schemaVersionPropValue);
        }
        // The value-type members are always written, even when zero or false. With FileCount 0,
        // Clean true and FindingCount 0, all three still appear.
        writer.WriteNumber(PropName_fileCount, value.FileCount);
        writer.WriteBoolean(PropName_clean, value.Clean);
        writer.WriteNumber(PropName_findingCount, value.FindingCount);
        global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.CheckFindingDto> __findingsGetterValue;
        // An empty Findings list is not null, so it is still written, as an empty array. Only a
        // null list drops the member.
        if ((__findingsGetterValue = value.Findings) != null)
        {
            writer.WritePropertyName(PropName_findings);
            IReadOnlyListCheckFindingDtoSerializeHandler(writer, __findingsGetterValue);
        }
        global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.SummaryNoteDto> __notesGetterValue;
        // Notes follows the same rule as Findings: omitted when null, written through its list
        // handler otherwise.
        if ((__notesGetterValue = value.Notes) != null)
        {
            writer.WritePropertyName(PropName_notes);
            IReadOnlyListSummaryNoteDtoSerializeHandler(writer, __notesGetterValue);
        }
        // Closes the object opened in either branch above. Every path that passes the null check
        // reaches this call exactly once.
        writer.WriteEndObject();
    }
    /// <summary>
    /// Lists the CheckResult constructor parameters in call order. When reading, the serializer
    /// matches JSON members to these by name and places each value at its Position in the argument
    /// array.
    /// </summary>
    private static JsonParameterInfoValues[] CheckResultCtorParamInit() => new JsonParameterInfoValues[]
    {
        new JsonParameterInfoValues
        {
            // All seven entries have HasDefaultValue false and IsNullable false, so each one is a
            // required constructor argument with no fallback value.
            Name = "SchemaVersion",
            ParameterType = typeof(int),
            Position = 0,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new JsonParameterInfoValues
        {
            Name = "Inputs",
            ParameterType = typeof(IReadOnlyList<CheckInputDto>),
            Position = 1,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new JsonParameterInfoValues
        {
            Name = "FileCount",
            ParameterType = typeof(int),
            Position = 2,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new JsonParameterInfoValues
        {
            Name = "Clean",
            ParameterType = typeof(bool),
            Position = 3,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new JsonParameterInfoValues
        {
            Name = "FindingCount",
            ParameterType = typeof(int),
            Position = 4,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new JsonParameterInfoValues
        {
            Name = "Findings",
            ParameterType = typeof(IReadOnlyList<CheckFindingDto>),
            Position = 5,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new JsonParameterInfoValues
        {
            Name = "Notes",
            ParameterType = typeof(IReadOnlyList<SummaryNoteDto>),
            Position = 6,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        }
    };

    /// <summary>
    /// Returns the JsonTypeInfo for CommandDto. It uses a custom converter when the options supply
    /// one, and otherwise builds object metadata from the initializer, parameter table and handler
    /// in this file.
    /// </summary>
    private JsonTypeInfo<CommandDto> Create_CommandDto(JsonSerializerOptions options)
    {
        // When the options carry a runtime converter for CommandDto, that converter's type info
        // wins and none of the metadata below is built.
        if (!TryGetTypeInfoForRuntimeCustomConverter<CommandDto>(options, out JsonTypeInfo<CommandDto> jsonTypeInfo))
        {
            // ObjectCreator is null, so there is no parameterless path. Deserialization always
            // calls the five-argument constructor, with args[0] to args[4] cast in the order given
            // by CommandDtoCtorParamInit.
            var objectInfo = new JsonObjectInfoValues<CommandDto>
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new global::PrineVik.Cli.Json.CommandDto((string)args[0], (string)args[1], (string)args[2], (global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.PositionalDto>)args[3], (global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.OptionDto>)args[4]),
                PropertyMetadataInitializer = _ => CommandDtoPropInit(options),
                ConstructorParameterMetadataInitializer = CommandDtoCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(CommandDto).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[]{typeof(string), typeof(string), typeof(string), typeof(IReadOnlyList<PositionalDto>), typeof(IReadOnlyList<OptionDto>)}, null),
                SerializeHandler = CommandDtoSerializeHandler
            };
            // CreateObjectInfo combines the creator, property metadata, constructor parameters and
            // SerializeHandler into one type info for these options.
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
            // A null NumberHandling means CommandDto sets no per-type number handling and falls
            // back to whatever the options specify.
            jsonTypeInfo.NumberHandling = default(JsonNumberHandling?);
        }
        // Records this context as the resolver for the type info on both paths, including the
        // custom-converter path.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Builds the five property descriptors for CommandDto: three strings followed by the two
    /// lists.
    /// </summary>
    private static JsonPropertyInfo[] CommandDtoPropInit(JsonSerializerOptions options)
    {
        // The slot order Name, Summary, Usage, Positionals, Options matches Position 0 to 4 in
        // CommandDtoCtorParamInit and the argument casts in Create_CommandDto.
        var properties = new JsonPropertyInfo[5];
        var info0 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(CommandDto),
            Converter = null,
            Getter = static obj => ((CommandDto)obj).Name,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Name",
            JsonPropertyName = null,
            AttributeProviderFactory = static () =>
            {
                return typeof(CommandDto).GetProperty("Name", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, typeof(string), Array.Empty<Type>(), null);
            }
        };
        properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
        // Unlike CheckResult, every CommandDto property is a reference type, so all five carry the
        // non-nullable marking.
        properties[0].IsGetNullable = false;
        properties[0].IsSetNullable = false;
        var info1 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(CommandDto),
            Converter = null,
            Getter = static obj => ((CommandDto)obj).Summary,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Summary",
            JsonPropertyName = null,
            AttributeProviderFactory = static () =>
            {
                return typeof(CommandDto).GetProperty("Summary", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, typeof(string), Array.Empty<Type>(), null);
            }
        };
        properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
        properties[1].IsGetNullable = false;
        properties[1].IsSetNullable = false;
        var info2 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(CommandDto),
            Converter = null,
            Getter = static obj => ((CommandDto)obj).Usage,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Usage",
            JsonPropertyName = null,
            AttributeProviderFactory = static () =>
            {
                return typeof(CommandDto).GetProperty("Usage", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, typeof(string), Array.Empty<Type>(), null);
            }
        };
        properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
        properties[2].IsGetNullable = false;
        properties[2].IsSetNullable = false;
        var info3 = new JsonPropertyInfoValues<IReadOnlyList<PositionalDto>>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(CommandDto),
            Converter = null,
            Getter = static obj => ((CommandDto)obj).Positionals,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Positionals",
            JsonPropertyName = null,
            AttributeProviderFactory = static () =>
            {
                return typeof(CommandDto).GetProperty("Positionals", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, typeof(IReadOnlyList<PositionalDto>), Array.Empty<Type>(), null);
            }
        };
        properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);
        properties[3].IsGetNullable = false;
        properties[3].IsSetNullable = false;
        var info4 = new JsonPropertyInfoValues<IReadOnlyList<OptionDto>>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(CommandDto),
            Converter = null,
            Getter = static obj => ((CommandDto)obj).Options,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Options",
            JsonPropertyName = null,
            AttributeProviderFactory = static () =>
            {
                return typeof(CommandDto).GetProperty("Options", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, typeof(IReadOnlyList<OptionDto>), Array.Empty<Type>(), null);
            }
        };
        properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);
        properties[4].IsGetNullable = false;
        properties[4].IsSetNullable = false;
        return properties;
    }

    /// <summary>
    /// Writes one CommandDto as a JSON object in the order Name, Summary, Usage, Positionals,
    /// Options. Any member whose value is null is omitted, so a DTO with every field null becomes
    /// an empty object.
    /// </summary>
    private void CommandDtoSerializeHandler(Utf8JsonWriter writer, global::PrineVik.Cli.Json.CommandDto value)
    {
        // A null CommandDto becomes the JSON literal null.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        // The object is opened before any member check because every member here is optional in
        // the output. This is simpler than CheckResult, whose first member is always present.
        writer.WriteStartObject();
        var __nameGetterValue = value.Name;
        // Each string is read once into a local, so the getter runs once whether or not the value
        // is written. An empty string is not null and is still written.
        if (__nameGetterValue != null)
        {
            writer.WriteString(PropName_name, __nameGetterValue);
        }
        var __summaryGetterValue = value.Summary;
        if (__summaryGetterValue != null)
        {
            writer.WriteString(PropName_summary, __summaryGetterValue);
        }
        var __usageGetterValue = value.Usage;
        if (__usageGetterValue != null)
        {
            writer.WriteString(PropName_usage, __usageGetterValue);
        }
        global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.PositionalDto> __positionalsGetterValue;
        // A null list is skipped. An empty list is passed to the list handler and comes out as an
        // empty array.
        if ((__positionalsGetterValue = value.Positionals) != null)
        {
            writer.WritePropertyName(PropName_positionals);
            IReadOnlyListPositionalDtoSerializeHandler(writer, __positionalsGetterValue);
        }
        global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.OptionDto> __optionsGetterValue;
        if ((__optionsGetterValue = value.Options) != null)
        {
            writer.WritePropertyName(PropName_options);
            IReadOnlyListOptionDtoSerializeHandler(writer, __optionsGetterValue);
        }
        writer.WriteEndObject();
    }
    /// <summary>
    /// Lists the CommandDto constructor parameters in call order. Position here must agree with the
    /// index cast in ObjectWithParameterizedConstructorCreator.
    /// </summary>
    private static JsonParameterInfoValues[] CommandDtoCtorParamInit() => new JsonParameterInfoValues[]
    {
        new JsonParameterInfoValues
        {
            // All five are required, non-nullable arguments with no default value.
            Name = "Name",
            ParameterType = typeof(string),
            Position = 0,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new JsonParameterInfoValues
        {
            Name = "Summary",
            ParameterType = typeof(string),
            Position = 1,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new JsonParameterInfoValues
        {
            Name = "Usage",
            ParameterType = typeof(string),
            Position = 2,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new JsonParameterInfoValues
        {
            Name = "Positionals",
            ParameterType = typeof(IReadOnlyList<PositionalDto>),
            Position = 3,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new JsonParameterInfoValues
        {
            Name = "Options",
            ParameterType = typeof(IReadOnlyList<OptionDto>),
            Position = 4,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        }
    };

    /// <summary>
    /// Exposes the type info for CompareLibraryResult through this context's options.
    /// </summary>
    public JsonTypeInfo<CompareLibraryResult> CompareLibraryResult
    {
        // On first access the type info is fetched from Options and stored in the backing field.
        // Later accesses return the stored instance without asking Options again.
        get => _CompareLibraryResult ??= (JsonTypeInfo<CompareLibraryResult>)Options.GetTypeInfo(typeof(CompareLibraryResult))!;
    }
}
