/*
 * Declares the card emulation contract: listing controllers through driver manager options and
 * sending a card to one controller, both asynchronous and cancellable.
 */
using TalvaTix.CardEmulation.Dto;

namespace TalvaTix.CardEmulation;

public interface ILyrixCardEmulator
{
    Task<GetControllersResponseDto> GetControllersAsync(DriverManagerOptions driverManagerOptions, CancellationToken cancellationToken = default);

    Task SendCardAsync(DriverManagerOptions driverManagerOptions, ControllerOptions controllerOptions, SendCardRequest sendCardRequest, CancellationToken cancellationToken = default);
}
