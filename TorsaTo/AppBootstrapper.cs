/*
 * Builds an AutoMapper mapper that converts four model types to their detail view models and back,
 * creating a fresh configuration on each call.
 */
using AutoMapper;
using TorsaTo.Models;
using TorsaTo.ViewModels;

namespace TorsaTo
{
    public static class AppBootstrapper
    {
        public static IMapper CreateMapper()
        {
            var mapperConfiguration =
                new MapperConfiguration(cfg =>
                {
                    // ReverseMap also registers the view-model-to-model direction, so edited
                    // detail view models can be mapped back onto the model types.
                    cfg.CreateMap<StockTakeItem, StockTakeItemDetailViewModel>().ReverseMap();
                    cfg.CreateMap<StockTake, StockTakeDetailViewModel>().ReverseMap();
                    cfg.CreateMap<MassInventoryMovement, MassInventoryMovementDetailViewModel>().ReverseMap();
                    cfg.CreateMap<MassInventoryMovementItem, MassInventoryMovementItemDetailViewModel>().ReverseMap();
                });

            return mapperConfiguration.CreateMapper();
        }
    }
}
