using PrineVik.Core.Model;

namespace PrineVik.Core.Merge;
