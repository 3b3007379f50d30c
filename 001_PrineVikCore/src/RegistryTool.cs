using PrineVik.Core.Hosting;
