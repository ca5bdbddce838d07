using Zenject;

namespace Fennelia.Networking.Commands {
	public class ResponseIdentifierCommand : ICommandContainer{
		public class Response: ICommandResponse{
			/// <summary>
			/// Carries only the identifier that pairs this reply with its request; no other
			/// payload.
			/// </summary>
			public int responseIdentifier;
		}
			
		public class ResponseExecutor: AbstractCommandResponseExecutor<Response>{
			protected override void Execute(Response response, ExecutorInfo info){
				//do nothing, response identifier only used under the hood
			}
		}
	}
}
