namespace PrineVik.Core.Model;
