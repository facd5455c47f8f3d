/*
 * Holds one value for each deployment environment and returns the one for a given environment.
 */
using System;

namespace Syvelio.Utilities
{
	[Serializable]
	public struct DeploymentEnvVar<T>
	{
		public T Development;
		public T Staging;
		public T Production;

		public DeploymentEnvVar(T development, T staging, T production)
		{
			this.Development = development;
			this.Staging = staging;
			this.Production = production;
		}

		public T GetFor(DeploymentEnv env)
		{
			// Any enum value outside the three named ones, such as a cast integer, throws
			// ArgumentOutOfRangeException.
			return env switch
			{
				DeploymentEnv.Development => this.Development,
				DeploymentEnv.Staging => this.Staging,
				DeploymentEnv.Production => this.Production,
				_ => throw new ArgumentOutOfRangeException(nameof(env), env, null)
			};
		}
	}
}
