namespace PrineVik.Core.Syntax;
