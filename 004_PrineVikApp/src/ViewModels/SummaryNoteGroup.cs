using System.Collections.Generic;

namespace PrineVik.App.ViewModels;

/// <summary>A heading with the note lines listed under it.</summary>
public sealed record SummaryNoteGroup(string Heading, IReadOnlyList<string> Lines);
