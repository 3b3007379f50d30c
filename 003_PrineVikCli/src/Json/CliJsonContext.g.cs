#nullable enable
#pragma warning disable CS0162 // Unreachable code
#pragma warning disable CS0219 // Variable assigned but never used
#pragma warning disable CS8601 // Possible null reference assignment
#pragma warning disable CS8602 // Dereference of a possibly null reference
#pragma warning disable CS8604 // Possible null reference argument

namespace PrineVik.Cli.Json
{
    using global::PrineVik.Core.Diff;
    using global::PrineVik.Core.Reporting;
    using global::System;
    using global::System.Buffers;
    using global::System.Collections.Generic;
    using global::System.Globalization;
    using global::System.Runtime.CompilerServices;
    using global::System.Text.Encodings.Web;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Converters;
    using global::System.Text.Json.Serialization.Metadata;

    /// <summary>
    /// Provides metadata for the PrineVik.CommandLine JSON contract and a source-generated serializer context.
    /// </summary>
    public sealed partial class CliJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.SummaryNoteDto>> Create_IReadOnlyListSummaryNoteDto(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.SummaryNoteDto>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.SummaryNoteDto>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.SummaryNoteDto>> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListSummaryNoteDtoSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.SummaryNoteDto>, global::PrineVik.Cli.Json.SummaryNoteDto>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void IReadOnlyListSummaryNoteDtoSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.SummaryNoteDto>? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::PrineVik.Cli.Json.SummaryNoteDto element in value)
            {
                SummaryNoteDtoSerializeHandler(writer, element);
            }
            writer.WriteEndArray();
        }

        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.TokenDto>> Create_IReadOnlyListTokenDto(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.TokenDto>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.TokenDto>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.TokenDto>> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListTokenDtoSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.TokenDto>, global::PrineVik.Cli.Json.TokenDto>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void IReadOnlyListTokenDtoSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.TokenDto>? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::PrineVik.Cli.Json.TokenDto element in value)
            {
                TokenDtoSerializeHandler(writer, element);
            }
            writer.WriteEndArray();
        }

        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.TokenLineDto>> Create_IReadOnlyListTokenLineDto(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.TokenLineDto>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.TokenLineDto>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.TokenLineDto>> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListTokenLineDtoSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.TokenLineDto>, global::PrineVik.Cli.Json.TokenLineDto>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void IReadOnlyListTokenLineDtoSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.TokenLineDto>? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::PrineVik.Cli.Json.TokenLineDto element in value)
            {
                TokenLineDtoSerializeHandler(writer, element);
            }
            writer.WriteEndArray();
        }

        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.ValidateInputDto>> Create_IReadOnlyListValidateInputDto(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.ValidateInputDto>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.ValidateInputDto>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.ValidateInputDto>> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListValidateInputDtoSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.ValidateInputDto>, global::PrineVik.Cli.Json.ValidateInputDto>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void IReadOnlyListValidateInputDtoSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.ValidateInputDto>? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::PrineVik.Cli.Json.ValidateInputDto element in value)
            {
                ValidateInputDtoSerializeHandler(writer, element);
            }
            writer.WriteEndArray();
        }

        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.ValidateLibraryDto>> Create_IReadOnlyListValidateLibraryDto(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.ValidateLibraryDto>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.ValidateLibraryDto>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.ValidateLibraryDto>> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListValidateLibraryDtoSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.ValidateLibraryDto>, global::PrineVik.Cli.Json.ValidateLibraryDto>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void IReadOnlyListValidateLibraryDtoSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.ValidateLibraryDto>? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::PrineVik.Cli.Json.ValidateLibraryDto element in value)
            {
                ValidateLibraryDtoSerializeHandler(writer, element);
            }
            writer.WriteEndArray();
        }

        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.ValidateNoteDto>> Create_IReadOnlyListValidateNoteDto(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.ValidateNoteDto>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.ValidateNoteDto>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.ValidateNoteDto>> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListValidateNoteDtoSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.ValidateNoteDto>, global::PrineVik.Cli.Json.ValidateNoteDto>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void IReadOnlyListValidateNoteDtoSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.ValidateNoteDto>? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::PrineVik.Cli.Json.ValidateNoteDto element in value)
            {
                ValidateNoteDtoSerializeHandler(writer, element);
            }
            writer.WriteEndArray();
        }

        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.WrittenFileDto>> Create_IReadOnlyListWrittenFileDto(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.WrittenFileDto>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.WrittenFileDto>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.WrittenFileDto>> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListWrittenFileDtoSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.WrittenFileDto>, global::PrineVik.Cli.Json.WrittenFileDto>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void IReadOnlyListWrittenFileDtoSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Cli.Json.WrittenFileDto>? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::PrineVik.Cli.Json.WrittenFileDto element in value)
            {
                WrittenFileDtoSerializeHandler(writer, element);
            }
            writer.WriteEndArray();
        }

        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Diff.TextRange>> Create_IReadOnlyListTextRange(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Diff.TextRange>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Diff.TextRange>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Diff.TextRange>> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListTextRangeSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Diff.TextRange>, global::PrineVik.Core.Diff.TextRange>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void IReadOnlyListTextRangeSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Diff.TextRange>? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::PrineVik.Core.Diff.TextRange element in value)
            {
                TextRangeSerializeHandler(writer, element);
            }
            writer.WriteEndArray();
        }

        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportDiffBlock>> Create_IReadOnlyListReportDiffBlock(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportDiffBlock>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportDiffBlock>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportDiffBlock>> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListReportDiffBlockSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportDiffBlock>, global::PrineVik.Core.Reporting.ReportDiffBlock>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void IReadOnlyListReportDiffBlockSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportDiffBlock>? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::PrineVik.Core.Reporting.ReportDiffBlock element in value)
            {
                ReportDiffBlockSerializeHandler(writer, element);
            }
            writer.WriteEndArray();
        }

        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportDiffLine>> Create_IReadOnlyListReportDiffLine(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportDiffLine>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportDiffLine>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportDiffLine>> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListReportDiffLineSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportDiffLine>, global::PrineVik.Core.Reporting.ReportDiffLine>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void IReadOnlyListReportDiffLineSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportDiffLine>? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::PrineVik.Core.Reporting.ReportDiffLine element in value)
            {
                ReportDiffLineSerializeHandler(writer, element);
            }
            writer.WriteEndArray();
        }

        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportProperty>> Create_IReadOnlyListReportProperty(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportProperty>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportProperty>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportProperty>> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListReportPropertySerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportProperty>, global::PrineVik.Core.Reporting.ReportProperty>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void IReadOnlyListReportPropertySerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportProperty>? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::PrineVik.Core.Reporting.ReportProperty element in value)
            {
                ReportPropertySerializeHandler(writer, element);
            }
            writer.WriteEndArray();
        }

        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportSection>> Create_IReadOnlyListReportSection(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportSection>>(options, out JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportSection>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportSection>> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListReportSectionSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportSection>, global::PrineVik.Core.Reporting.ReportSection>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void IReadOnlyListReportSectionSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::PrineVik.Core.Reporting.ReportSection>? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::PrineVik.Core.Reporting.ReportSection element in value)
            {
                ReportSectionSerializeHandler(writer, element);
            }
            writer.WriteEndArray();
        }
    }
}
