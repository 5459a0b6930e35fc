// Stand-in for ClickOnce deployment (System.Deployment.Application), which Mono lacks. Built only where the
// build is not on Windows. This program is never installed by ClickOnce here, so CurrentDeployment throws,
// as it does for a program that was not.
using System;

namespace System.Deployment.Application
{
	internal class InvalidDeploymentException : InvalidOperationException
	{
		public InvalidDeploymentException() : base("The program was not installed by ClickOnce.")
		{
		}
	}

	internal class ApplicationDeployment
	{
		public static ApplicationDeployment CurrentDeployment => throw new InvalidDeploymentException();

		public Version CurrentVersion => null;
	}
}
