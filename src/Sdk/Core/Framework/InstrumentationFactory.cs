using System;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
	public static class InstrumentationFactory
	{
        /// <summary>
        /// Get a tracer instance
        /// </summary>
        /// <param name="type">Object - derived class</param>
        /// <returns>Tracer object instance</returns>
        public static ITracer CreateTracer(Type type)
        {
            return  CreateTracerObject(type.FullName);
        }

        /// <summary>
        /// Get a tracer instance
        /// </summary>
        /// <param name="name">Tracer name</param>
        /// <returns>Tracer object instance</returns>
        public static ITracer CreateTracer(string name)
        {
            return  CreateTracerObject(name);
        }

        /// <summary>
        /// Get a tracer instance 
        /// </summary>
        /// <param name="name">Tracer name</param>
        /// <param name="parent"></param>
        /// <returns>Tracer object instance</returns>
        /// <remarks>
        /// Create a child tracer. The child name is created by appending name to the 
        /// parent name
        /// </remarks>
        public static ITracer CreateChildTracer(string name, ITracer parent)
        {
            return  CreateTracerObject(parent.Source + "." + name);
        }

        /// <summary>
        /// Create tracer for migration in MigrationLog folder
        /// </summary>
        /// <param name="type"></param>
        /// <returns>Tracer configured to log in MigrationLog/&lt;Fully-qualified-classname&gt;.log</returns>
        public static ITracer CreateMigrationTracer(System.Type type)
        {
            return CreateChildTracer(type.FullName, CreateTracer("MigrationLog"));
        }

        public static ITracer CreateUpgradeTracer(System.Type type)
        {
            return CreateChildTracer(type.FullName, CreateTracer("UpgradeLog"));
        }

        private static ITracer CreateTracerObject(string name)
        {
            return new IXVEVO.Imaging.Wjp.Core.Framework.Tracer(name);
        }

	}
}
