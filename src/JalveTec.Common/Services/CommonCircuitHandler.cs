/*
 * Tracks whether a Blazor Server circuit currently has a live connection by setting a flag in the
 * framework's connection-up and connection-down callbacks.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Server.Circuits;

namespace JalveTec.Common.Services
{
    /// <summary>
    /// 회로의 연결 상태 (IsConnected). 호스트가 범위(scoped) CircuitHandler로 등록합니다.
    /// </summary>
    public class CommonCircuitHandler : CircuitHandler
    {
        /// <summary>
        /// Starts false, so code that reads it before the first connection-up callback sees the
        /// circuit as disconnected.
        /// </summary>
        public bool IsConnected { get; private set; }

        public override Task OnConnectionUpAsync(Circuit circuit, CancellationToken cancellationToken)
        {
            IsConnected = true;
            return Task.CompletedTask;
        }

        public override Task OnConnectionDownAsync(Circuit circuit, CancellationToken cancellationToken)
        {
            IsConnected = false;
            return Task.CompletedTask;
        }
    }
}
