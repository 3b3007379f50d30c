/*
 * Supplies System.Text.Json metadata on CliJsonContext for three DTO types: SideDto,
 * SummaryNoteDto and SummarySideDto. For each type there are up to three pieces: a per-property
 * array of JsonPropertyInfo entries, a constructor-parameter description, and a serialize handler
 * that writes straight to a Utf8JsonWriter. The Create_ methods put these pieces together into a
 * JsonTypeInfo, unless the options already supply a custom converter for that type. Every property
 * setter here throws, so reading JSON builds objects only through the parameterized constructor.
 * Its arguments are matched by the Position values in the CtorParamInit arrays. When writing, null
 * reference members are left out, while int members are always written.
 */
#nullable enable
#pragma warning disable CS0162
#pragma warning disable SYSLIB1220,SYSLIB1221
namespace PrineVik.Cli.Json
{
    using System;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;
    public sealed partial class CliJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds the seven property descriptors for SideDto from the given options. The entries
        /// are in the same order as the constructor parameters in SideDtoCtorParamInit (Path at 0
        /// through Sha256 at 6). Each block fills a JsonPropertyInfoValues, turns it into a
        /// JsonPropertyInfo bound to these options, and stores it at a fixed index.
        /// </summary>
        private static JsonPropertyInfo[] SideDtoPropInit(JsonSerializerOptions options)
        {
            // The length must equal the number of blocks below. Adding a property block without
            // growing this array throws IndexOutOfRangeException when the metadata is first built.
            var properties = new JsonPropertyInfo[7];

            {
                // The getter casts the boxed object to SideDto, so it throws InvalidCastException
                // if it is handed any other type. The setter always throws, because these
                // properties are init-only; values for deserialization arrive through the
                // constructor instead.
                var objectInfo = new JsonPropertyInfoValues<string>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::PrineVik.Cli.Json.SideDto),
                    Converter = null,
                    Getter = static obj => ((global::PrineVik.Cli.Json.SideDto)obj).Path,
                    Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                    IgnoreCondition = default,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = default,
                    PropertyName = "Path",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::PrineVik.Cli.Json.SideDto).GetProperty("Path", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), Array.Empty<System.Type>(), null),
                };

                // CreatePropertyInfo ties the descriptor to the options passed in, so converters
                // and naming are resolved against those same options.
                properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, objectInfo);
                // Marks Path as non-nullable for reading and writing. When the options respect
                // nullable annotations, the serializer rejects a null here instead of passing it
                // through.
                properties[0].IsGetNullable = false;
                properties[0].IsSetNullable = false;
            }

            {
                // Entry is declared as string?, so this block sets no nullability flags, and a
                // null Entry is accepted in both directions.
                var objectInfo = new JsonPropertyInfoValues<string?>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::PrineVik.Cli.Json.SideDto),
                    Converter = null,
                    Getter = static obj => ((global::PrineVik.Cli.Json.SideDto)obj).Entry,
                    Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                    IgnoreCondition = default,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = default,
                    PropertyName = "Entry",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::PrineVik.Cli.Json.SideDto).GetProperty("Entry", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), Array.Empty<System.Type>(), null),
                };

                // No IsGetNullable or IsSetNullable lines follow, unlike the non-nullable string
                // properties; this is what lets Entry be null.
                properties[1] = JsonMetadataServices.CreatePropertyInfo<string?>(options, objectInfo);
            }

            {
                // FileType follows the same non-nullable string pattern as Path.
                var objectInfo = new JsonPropertyInfoValues<string>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::PrineVik.Cli.Json.SideDto),
                    Converter = null,
                    Getter = static obj => ((global::PrineVik.Cli.Json.SideDto)obj).FileType,
                    Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                    IgnoreCondition = default,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = default,
                    PropertyName = "FileType",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::PrineVik.Cli.Json.SideDto).GetProperty("FileType", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), Array.Empty<System.Type>(), null),
                };

                // Flagging FileType as non-nullable means a null from JSON can be refused when
                // nullable annotations are enforced.
                properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, objectInfo);
                properties[2].IsGetNullable = false;
                properties[2].IsSetNullable = false;
            }

            {
                // Encoding is another non-nullable string, built the same way as Path and
                // FileType.
                var objectInfo = new JsonPropertyInfoValues<string>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::PrineVik.Cli.Json.SideDto),
                    Converter = null,
                    Getter = static obj => ((global::PrineVik.Cli.Json.SideDto)obj).Encoding,
                    Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                    IgnoreCondition = default,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = default,
                    PropertyName = "Encoding",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::PrineVik.Cli.Json.SideDto).GetProperty("Encoding", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), Array.Empty<System.Type>(), null),
                };

                properties[3] = JsonMetadataServices.CreatePropertyInfo<string>(options, objectInfo);
                properties[3].IsGetNullable = false;
                properties[3].IsSetNullable = false;
            }

            {
                // Bytes is an int. A value type cannot be null, so no nullability flags are set.
                // NumberHandling stays default, which means the options decide whether quoted
                // numbers are allowed.
                var objectInfo = new JsonPropertyInfoValues<int>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::PrineVik.Cli.Json.SideDto),
                    Converter = null,
                    Getter = static obj => ((global::PrineVik.Cli.Json.SideDto)obj).Bytes,
                    Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                    IgnoreCondition = default,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = default,
                    PropertyName = "Bytes",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::PrineVik.Cli.Json.SideDto).GetProperty("Bytes", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(int), Array.Empty<System.Type>(), null),
                };

                properties[4] = JsonMetadataServices.CreatePropertyInfo<int>(options, objectInfo);
            }

            {
                // Lines is handled exactly like Bytes: an int with default number handling.
                var objectInfo = new JsonPropertyInfoValues<int>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::PrineVik.Cli.Json.SideDto),
                    Converter = null,
                    Getter = static obj => ((global::PrineVik.Cli.Json.SideDto)obj).Lines,
                    Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                    IgnoreCondition = default,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = default,
                    PropertyName = "Lines",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::PrineVik.Cli.Json.SideDto).GetProperty("Lines", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(int), Array.Empty<System.Type>(), null),
                };

                properties[5] = JsonMetadataServices.CreatePropertyInfo<int>(options, objectInfo);
            }

            {
                // Sha256 is the last entry, at index 6, matching constructor position 6.
                var objectInfo = new JsonPropertyInfoValues<string>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::PrineVik.Cli.Json.SideDto),
                    Converter = null,
                    Getter = static obj => ((global::PrineVik.Cli.Json.SideDto)obj).Sha256,
                    Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                    IgnoreCondition = default,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = default,
                    PropertyName = "Sha256",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::PrineVik.Cli.Json.SideDto).GetProperty("Sha256", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), Array.Empty<System.Type>(), null),
                };

                properties[6] = JsonMetadataServices.CreatePropertyInfo<string>(options, objectInfo);
                properties[6].IsGetNullable = false;
                properties[6].IsSetNullable = false;
            }

            // The caller gets all seven entries, with no null slots, provided every block above
            // has run.
            return properties;
        }

        private void SideDtoSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::PrineVik.Cli.Json.SideDto? value)
        {
            // A null DTO becomes a JSON null literal and not an empty object; the early return
            // skips WriteStartObject.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // Every path below that gets here must reach WriteEndObject, or the writer is left
            // inside an unclosed object.
            writer.WriteStartObject();

            {
                // The member is read once into a local, so the null test and the write use the
                // same value.
                var typedValue =

                    value.Path;
                // A null string is left out entirely instead of being written as null. This
                // applies even to members flagged non-nullable in SideDtoPropInit.
                if (typedValue != null)
                {
                    // PropName_path is the pre-encoded key used for this member.
                    writer.WriteString(PropName_path, typedValue);
                }
            }
            {
                var typedValue =

                    value.Entry;
                if (typedValue != null)
                {
                    // Entry is the member that is expected to be null, and when it is, its key is
                    // absent from the output.
                    writer.WriteString(PropName_entry, typedValue);
                }
            }
            {
                var typedValue =

                    value.FileType;
                if (typedValue != null)
                {
                    // FileType is written only when present; with the same null check, a null
                    // value would drop the key.
                    writer.WriteString(PropName_fileType, typedValue);
                }
            }
            {
                var typedValue =

                    value.Encoding;
                if (typedValue != null)
                {
                    // Encoding gets the same skip-on-null treatment as the other strings.
                    writer.WriteString(PropName_encoding, typedValue);
                }
            }
            // The int counts are written with no condition, so a value of 0 still produces a key
            // with 0.
            writer.WriteNumber(PropName_bytes, value.Bytes);
            // Lines is always written after Bytes, which keeps the numeric pair next to each other
            // in the output.
            writer.WriteNumber(PropName_lines, value.Lines);
            {
                var typedValue =

                    value.Sha256;
                if (typedValue != null)
                {
                    // Sha256 is the last key written before the object closes.
                    writer.WriteString(PropName_sha256, typedValue);
                }
            }

            // Closes the object opened at WriteStartObject, which leaves the writer ready for the
            // next value.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Describes the seven SideDto constructor parameters. Position is the index into the
        /// argument array that the constructor creator reads, so it has to match both the
        /// constructor signature and the cast order in the creator lambda. No parameter has a
        /// default value. Only Entry is marked nullable.
        /// </summary>
        private static JsonParameterInfoValues[] SideDtoCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                // Name links each parameter to the property descriptor of the same name. This is
                // how a JSON property's value is routed to a constructor argument.
                Name = "Path",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Entry",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
            new()
            {
                Name = "FileType",
                ParameterType = typeof(string),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Encoding",
                ParameterType = typeof(string),
                Position = 3,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Bytes",
                ParameterType = typeof(int),
                Position = 4,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Lines",
                ParameterType = typeof(int),
                Position = 5,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Sha256",
                ParameterType = typeof(string),
                Position = 6,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
        };

        /// <summary>
        /// Returns the metadata for SummaryNoteDto. If the options hold a converter for this type,
        /// that converter's type info is used and the object description below is skipped. Either
        /// way, the result is stamped with this context as its resolver.
        /// </summary>
        private JsonTypeInfo<global::PrineVik.Cli.Json.SummaryNoteDto> Create_SummaryNoteDto(JsonSerializerOptions options)
        {
            // TryGetTypeInfoForRuntimeCustomConverter returns true only when the options provide a
            // converter for SummaryNoteDto; the negation means the normal object path runs
            // otherwise.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::PrineVik.Cli.Json.SummaryNoteDto>(options, out JsonTypeInfo<global::PrineVik.Cli.Json.SummaryNoteDto> jsonTypeInfo))
            {
                // The values below wire the creator, property initializer, constructor-parameter
                // initializer and serialize handler into a single object description.
                var objectInfo = new JsonObjectInfoValues<global::PrineVik.Cli.Json.SummaryNoteDto>
                {
                    // ObjectCreator is null, so no parameterless construction is available;
                    // reading must go through the six-argument constructor. The creator lambda
                    // casts args[0] to args[5] by position. For example, args[3] must already be
                    // an IReadOnlyList<string>, and args[4] may be null because Detail is string?.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::PrineVik.Cli.Json.SummaryNoteDto((string)args[0], (string)args[1], (string)args[2], (global::System.Collections.Generic.IReadOnlyList<string>)args[3], (string?)args[4], (string)args[5]),
                    PropertyMetadataInitializer = _ => SummaryNoteDtoPropInit(options),
                    ConstructorParameterMetadataInitializer = SummaryNoteDtoCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::PrineVik.Cli.Json.SummaryNoteDto).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string), typeof(string), typeof(string), typeof(global::System.Collections.Generic.IReadOnlyList<string>), typeof(string), typeof(string) }, null),
                    SerializeHandler = SummaryNoteDtoSerializeHandler,
                };

                // CreateObjectInfo builds the JsonTypeInfo against these options. The property and
                // parameter initializers are passed as delegates and are not called at this line.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::PrineVik.Cli.Json.SummaryNoteDto>(options, objectInfo);
                // Default number handling on the type leaves the options' number-handling setting
                // in effect for SummaryNoteDto.
                jsonTypeInfo.NumberHandling = default;
            }
            // This runs on both branches, so even converter-backed type info reports this context
            // as the resolver it came from.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Builds the six SummaryNoteDto property descriptors in constructor order: Kind, Side,
        /// Name, Paths, Detail and Message. All of them are non-nullable except Detail.
        /// </summary>
        private static JsonPropertyInfo[] SummaryNoteDtoPropInit(JsonSerializerOptions options)
        {
            // The array length must equal the six blocks below; an extra block without resizing
            // would throw IndexOutOfRangeException.
            var properties = new JsonPropertyInfo[6];

            {
                // Kind follows the same pattern as the SideDto strings: a getter that casts, a
                // setter that always throws, and non-nullable flags.
                var objectInfo = new JsonPropertyInfoValues<string>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::PrineVik.Cli.Json.SummaryNoteDto),
                    Converter = null,
                    Getter = static obj => ((global::PrineVik.Cli.Json.SummaryNoteDto)obj).Kind,
                    Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                    IgnoreCondition = default,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = default,
                    PropertyName = "Kind",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::PrineVik.Cli.Json.SummaryNoteDto).GetProperty("Kind", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), Array.Empty<System.Type>(), null),
                };

                // The descriptor for Kind is bound to the same options that Create_SummaryNoteDto
                // was called with.
                properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, objectInfo);
                properties[0].IsGetNullable = false;
                properties[0].IsSetNullable = false;
            }

            {
                // Side is a plain string here, not a SideDto object, as the typeof(string) in the
                // reflection lookup also shows.
                var objectInfo = new JsonPropertyInfoValues<string>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::PrineVik.Cli.Json.SummaryNoteDto),
                    Converter = null,
                    Getter = static obj => ((global::PrineVik.Cli.Json.SummaryNoteDto)obj).Side,
                    Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                    IgnoreCondition = default,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = default,
                    PropertyName = "Side",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::PrineVik.Cli.Json.SummaryNoteDto).GetProperty("Side", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), Array.Empty<System.Type>(), null),
                };

                properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, objectInfo);
                properties[1].IsGetNullable = false;
                properties[1].IsSetNullable = false;
            }

            {
                // Name is a non-nullable string, built the same way as Kind and Side.
                var objectInfo = new JsonPropertyInfoValues<string>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::PrineVik.Cli.Json.SummaryNoteDto),
                    Converter = null,
                    Getter = static obj => ((global::PrineVik.Cli.Json.SummaryNoteDto)obj).Name,
                    Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                    IgnoreCondition = default,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = default,
                    PropertyName = "Name",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::PrineVik.Cli.Json.SummaryNoteDto).GetProperty("Name", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), Array.Empty<System.Type>(), null),
                };

                properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, objectInfo);
                properties[2].IsGetNullable = false;
                properties[2].IsSetNullable = false;
            }

            {
                // Paths is the only collection property in this file. Its descriptor is typed as
                // IReadOnlyList<string>, so the element handling comes from that list type's own
                // metadata.
                var objectInfo = new JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<string>>
                {
                    // Like the scalar properties, Paths cannot be assigned after construction; a
                    // list read from JSON reaches the object only through constructor position 3.
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::PrineVik.Cli.Json.SummaryNoteDto),
                    Converter = null,
                    Getter = static obj => ((global::PrineVik.Cli.Json.SummaryNoteDto)obj).Paths,
                    Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                    IgnoreCondition = default,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = default,
                    PropertyName = "Paths",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::PrineVik.Cli.Json.SummaryNoteDto).GetProperty("Paths", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.IReadOnlyList<string>), Array.Empty<System.Type>(), null),
                };

                // Paths is flagged non-nullable, so when annotations are enforced a null list is
                // refused, even though the serialize handler would simply leave it out.
                properties[3] = JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<string>>(options, objectInfo);
                properties[3].IsGetNullable = false;
                properties[3].IsSetNullable = false;
            }

            {
                // Detail is string?, so it gets no nullability flags, matching IsNullable = true
                // on its constructor parameter.
                var objectInfo = new JsonPropertyInfoValues<string?>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::PrineVik.Cli.Json.SummaryNoteDto),
                    Converter = null,
                    Getter = static obj => ((global::PrineVik.Cli.Json.SummaryNoteDto)obj).Detail,
                    Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                    IgnoreCondition = default,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = default,
                    PropertyName = "Detail",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::PrineVik.Cli.Json.SummaryNoteDto).GetProperty("Detail", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), Array.Empty<System.Type>(), null),
                };

                // No flag lines follow, which keeps a null Detail legal for both reading and
                // writing.
                properties[4] = JsonMetadataServices.CreatePropertyInfo<string?>(options, objectInfo);
            }

            {
                // Message is the last descriptor, at index 5, matching constructor position 5.
                var objectInfo = new JsonPropertyInfoValues<string>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::PrineVik.Cli.Json.SummaryNoteDto),
                    Converter = null,
                    Getter = static obj => ((global::PrineVik.Cli.Json.SummaryNoteDto)obj).Message,
                    Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                    IgnoreCondition = default,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = default,
                    PropertyName = "Message",
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::PrineVik.Cli.Json.SummaryNoteDto).GetProperty("Message", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), Array.Empty<System.Type>(), null),
                };

                // Message is flagged non-nullable for both directions.
                properties[5] = JsonMetadataServices.CreatePropertyInfo<string>(options, objectInfo);
                properties[5].IsGetNullable = false;
                properties[5].IsSetNullable = false;
            }

            // Returns all six descriptors in constructor order.
            return properties;
        }

        /// <summary>
        /// Writes a SummaryNoteDto as one JSON object, with the same null rules as the SideDto
        /// handler: a null DTO becomes JSON null, and null members are left out. Paths is the one
        /// member whose value is not a single scalar write.
        /// </summary>
        private void SummaryNoteDtoSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::PrineVik.Cli.Json.SummaryNoteDto? value)
        {
            // A null SummaryNoteDto is written as a JSON null literal, and no object is opened.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            {
                var typedValue =

                    value.Kind;
                if (typedValue != null)
                {
                    // Kind is written first, so it leads the object's keys whenever it is
                    // non-null.
                    writer.WriteString(PropName_kind, typedValue);
                }
            }
            {
                var typedValue =

                    value.Side;
                if (typedValue != null)
                {
                    // Side is written as a plain string value.
                    writer.WriteString(PropName_side, typedValue);
                }
            }
            {
                var typedValue =

                    value.Name;
                if (typedValue != null)
                {
                    // Name is left out when null, just like the other strings.
                    writer.WriteString(PropName_name, typedValue);
                }
            }
            {
                var typedValue =

                    value.Paths;
                // A null Paths list drops the key; an empty list still gets the key and is handed
                // to the list handler.
                if (typedValue != null)
                {
                    // Inside an object, Utf8JsonWriter needs a property name before any value.
                    // Writing the key first makes the value written by the list handler belong to
                    // it.
                    writer.WritePropertyName(PropName_paths);
                    // IReadOnlyListStringSerializeHandler writes the list's value right after the
                    // key that was just written.
                    IReadOnlyListStringSerializeHandler(writer, typedValue);
                }
            }
            {
                var typedValue =

                    value.Detail;
                if (typedValue != null)
                {
                    // Detail is the member most likely to be absent, because it is the nullable
                    // one.
                    writer.WriteString(PropName_detail, typedValue);
                }
            }
            {
                var typedValue =

                    value.Message;
                if (typedValue != null)
                {
                    // Message is written last before the object closes.
                    writer.WriteString(PropName_message, typedValue);
                }
            }

            // Closes the object opened at WriteStartObject.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Describes the six SummaryNoteDto constructor parameters. Positions 0 to 5 match the
        /// casts in the constructor creator lambda. Only Detail, at position 4, is nullable, and no
        /// parameter has a default value.
        /// </summary>
        private static JsonParameterInfoValues[] SummaryNoteDtoCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                // Kind at position 0 is routed from the JSON property that matches this name.
                Name = "Kind",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Side",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Name",
                ParameterType = typeof(string),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Paths",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<string>),
                Position = 3,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Detail",
                ParameterType = typeof(string),
                Position = 4,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
            new()
            {
                Name = "Message",
                ParameterType = typeof(string),
                Position = 5,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
        };

        /// <summary>
        /// Returns the metadata for SummarySideDto by the same steps as Create_SummaryNoteDto:
        /// first check for a converter in the options, otherwise build an object description from a
        /// two-argument constructor.
        /// </summary>
        private JsonTypeInfo<global::PrineVik.Cli.Json.SummarySideDto> Create_SummarySideDto(JsonSerializerOptions options)
        {
            // A converter registered in the options for SummarySideDto takes precedence over the
            // description built below.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::PrineVik.Cli.Json.SummarySideDto>(options, out JsonTypeInfo<global::PrineVik.Cli.Json.SummarySideDto> jsonTypeInfo))
            {
                // The description references SummarySideDtoPropInit, SummarySideDtoCtorParamInit
                // and SummarySideDtoSerializeHandler, wired the same way as for the other DTOs.
                var objectInfo = new JsonObjectInfoValues<global::PrineVik.Cli.Json.SummarySideDto>
                {
                    // With no parameterless creator, reading JSON always calls the constructor
                    // taking two strings. The lambda casts args[0] and args[1], so both argument
                    // slots must hold strings or null.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::PrineVik.Cli.Json.SummarySideDto((string)args[0], (string)args[1]),
                    PropertyMetadataInitializer = _ => SummarySideDtoPropInit(options),
                    ConstructorParameterMetadataInitializer = SummarySideDtoCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::PrineVik.Cli.Json.SummarySideDto).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string), typeof(string) }, null),
                    SerializeHandler = SummarySideDtoSerializeHandler,
                };

                // The JsonTypeInfo is built here against the same options that are passed to the
                // property initializer.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::PrineVik.Cli.Json.SummarySideDto>(options, objectInfo);
                // No type-level number handling is set, so the options' setting applies.
                jsonTypeInfo.NumberHandling = default;
            }
            // As in Create_SummaryNoteDto, the resolver stamp is applied whether or not a
            // converter was found.
            jsonTypeInfo.OriginatingResolver = this;
            // The caller receives the converter-backed info or the object info, in both cases
            // linked to this context.
            return jsonTypeInfo;
        }
    }
}
#pragma warning restore CS0162
#pragma warning restore SYSLIB1220,SYSLIB1221
