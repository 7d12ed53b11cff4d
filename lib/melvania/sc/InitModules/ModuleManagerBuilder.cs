/*
 * Creates a ModuleManager and fills it from the module and functional-configuration descriptions
 * supplied by an IPrvContentS. Fixed BY and BA module types are built by named builder classes.
 * CBUS modules and aggregate functional blocks are built by reflection, matching each description
 * key to a concrete builder class name. One ErrorHandler is shared by the static ModuleManager
 * handler, the functional-block list and the TS manager; each construction failure is reported to
 * it as a warning, and building moves on to the next entry. InstantiateModules drives the whole
 * sequence and returns the filled manager.
 */
using System;
using System.Reflection;
using System.Collections;

using melvania.sc.ScanLib;
using melvania.lib.Interfaces;
using melvania.lib.RelPRV;

namespace melvania.sc.InitModules
{
	/// <summary>
	/// Arrange creation and initialization of modules
	/// </summary>	
	public class ModuleManagerBuilder
	{
		protected ModuleManager manager;
		
		public ModuleManager Manager
		{
			get{ return manager; }
		}
		
		protected void Init()
		{
		}
		
		public ModuleManagerBuilder(IPrvContentS _prvC)
		{
			m_prvC = _prvC;
			manager = new ModuleManager();
			ErrorHandler eh = new ErrorHandler();
			ErrorHandlerInit(eh);
		}
		
		/// <summary>
		/// Leaves manager and m_prvC null; a subclass using this constructor must assign them
		/// before calling ErrorHandlerInit or InstantiateModules, which use them.
		/// </summary>
		protected ModuleManagerBuilder()
		{
		}
		
		protected void ErrorHandlerInit(ErrorHandler eh)
		{
			// The handler is static on ModuleManager, so each new builder replaces the handler
			// every manager reports to.
			ModuleManager.ErrHandler = eh;
			manager.Fblocks.ErrHandler = eh;
			manager.m_TSManager.ErrHandler = eh;
        }
				
		/// <summary>		
		/// Top level method
		/// </summary>
		public ModuleManager InstantiateModules(CBUSMapper cbm)
		{
			// Mapping must be set first, because InstantiateCBUS passes it as the first
			// constructor argument to every CBUS builder.
			Mapping = cbm;
		
			Hashtable modules = m_prvC.ModuleDescriptions();
			// A missing key gives null, and each Instantiate method returns early on null. With
			// as, a description of the wrong type is also skipped, but the BA83 and BA88 casts
			// throw instead.
			InstantiateBY73(modules["BY73"] as IBY73ModuleDescription);
			InstantiateBY73B(modules["BY73B"] as IBY73ModuleDescription);
  		    InstantiateBY73C(modules["BY73C"] as IBY73ModuleDescription);
			InstantiateBY74A(modules["BY74A"] as IBY73ModuleDescription);
			InstantiateBY76(modules["BY76"] as IBY73ModuleDescription);
        	InstantiateBA83((IBA83ModuleDescription)modules["BA83"]);
        	InstantiateBA88((IBA83ModuleDescription)modules["BA88"]);
        
        	// Runs after the fixed modules and before aggregate blocks, so the final
        	// ListRolesPresence calls see blocks from every stage.
        	InstantiateCBUS();
        	InstantiateDeflectionSystem();
        	
			Hashtable configs = m_prvC.FunctionalConfigurations();

			if (configs.Count != 0)
				InstantiateAggregateFB(configs);
			
			manager.Fblocks.ListRolesPresence();
			manager.m_TSManager.ListRolesPresence();
			
			return manager;
		}
		
		private CBUSMapper Mapping;    	        
		
		protected IPrvContentS m_prvC;	
		
        /// <summary>
        /// Each fixed-type method builds one module and runs InitModule, or does nothing when the
        /// description is absent.
        /// </summary>
        private void InstantiateBY73(IBY73ModuleDescription imd)
        {
            if (imd == null)
                return;

            ModuleBuilder module_builder = new Module_BY73(imd);
            module_builder.InitModule();
        }
        
        private void InstantiateBY73B(IBY73ModuleDescription imd)
        {
            if (imd == null)
                return;
                
            ModuleBuilder module_builder = new Module_BY73B(imd);
            module_builder.InitModule();            
        }
        
        private void InstantiateBY73C(IBY73ModuleDescription imd)
        {
             if (imd == null)
                return;
                
            ModuleBuilder module_builder = new Module_BY73C(imd);
            module_builder.InitModule();            
        }
        
		private void InstantiateBY74A(IBY73ModuleDescription imd)
        {
            if (imd == null)
                return;
                
            ModuleBuilder module_builder = new Module_BY74A(imd);
            module_builder.InitModule();            
        }
        
		private void InstantiateBY76(IBY73ModuleDescription imd)
        {
            if (imd == null)
                return;
                
            ModuleBuilder module_builder = new Module_BY76(imd);
            module_builder.InitModule();                                    
        }
        
        private void InstantiateBA83(IBA83ModuleDescription imd)
        {
            if (imd == null)
                return;
                            
            ModuleBuilder module_builder = new Module_BA83(imd);
            module_builder.InitModule();
        }
        
        private void InstantiateBA88(IBA83ModuleDescription imd)
        {
            if (imd == null)
                return;
                
            ModuleBuilder module_builder = new Module_BA88(imd);
            module_builder.InitModule();                        
        }
                
		/// <summary>
		/// Searches the module of the runtime builder type first, so a subclass in another module
		/// can be found, then the base type's module. It keeps the first class found for each
		/// simple name; Hashtable.Add throws if two matching classes in the same module share a
		/// name.
		/// </summary>
		protected Hashtable EnumerateProperSubclasses(Type type)
		{
			Type t = this.GetType();
			System.Reflection.Module this_module = t.Module;
			System.Reflection.Module the_module = type.Module;
			
			Type[] modBuilders = this_module.FindTypes(new TypeFilter(InterfaceFilter), type);
			Hashtable result = new Hashtable();
			foreach (Type b in modBuilders)
				result.Add(b.Name, b);
				
			if (this_module != the_module)
			{
			    modBuilders = the_module.FindTypes(new TypeFilter(InterfaceFilter), type);
			    foreach (Type b in modBuilders)
				    if (!result.ContainsKey(b.Name))
					    result.Add(b.Name, b);
			}
			
			return result;
		}

		public static bool InterfaceFilter(Type _type, object _if)
		{
		    // IsSubclassOf excludes the base type itself, and abstract classes such as Contr_x are
		    // dropped, so only buildable classes like Contr_0 and Contr_1 are keyed.
		    if (_type.IsSubclassOf((Type)_if) && !_type.IsAbstract)
			    return true;
		    else
		        return false;
        }

		/// <summary>
		/// Constructing objects which classes implement IModuleBuilder
		/// Using .NET reflection methods
		/// </summary>
		/// <param name="ModuleBuilders">mapping of module types to module builder classes</param>
		/// <param name="_modules">retrieved module information (prvC) (mapping module types to module descriptions)</param>
		/// <param name="_args">arguments to the builder constructor method</param>
        protected void InstantiateByBuilders(Hashtable ModuleBuilders, Hashtable _modules, object[] _args)
        {
     
			object [] parameters;
       	     	 
       	 	foreach(DictionaryEntry de in _modules)
       	 	{
       	 		ModuleBuilder module_builder;
       	 		object prm = de.Value;
  				// The constructor signature is the runtime types of _args, except that the last
  				// slot takes the description's runtime type; for CBUS builders this is the type of
  				// Mapping, then the type of the description.
  				Type[] t = new Type[_args.Length];
				// All args protopys are equal besides the last one - module descriptor
				for (int j = 0; j < _args.Length - 1; t[j] = _args[j].GetType(), j++)
				    ; 
				// Description keys must equal a builder class name, for example key BW61 selects
				// class BW61; unknown keys are reported and skipped.
				if(!ModuleBuilders.Contains(de.Key))
				{
					ModuleManager.ErrHandler.NotifyError("Unknown module type found : " + de.Key, ErrorLevel.Warning, ErrorLocation.Processing);
					continue;
				}
				Type ty = (Type)ModuleBuilders[de.Key] ;
                
                try
                {
					Type prmType = null;
                	if(prm != null)
                	{
                		// _args itself is reused: its last slot is overwritten with each entry's
                		// description before Invoke.
                		parameters = _args ;
                		parameters[_args.Length - 1] = prm;
                		prmType = prm.GetType();
                		t[_args.Length - 1] = prmType;
                		// If no public constructor matches, GetConstructor returns null and Invoke
                		// throws, which the catch reports as a warning.
                		ConstructorInfo constr = ty.GetConstructor(t);  
                		module_builder = (ModuleBuilder)constr.Invoke(parameters);
               		}
                	else
                	{
                    	// A null description selects a public parameterless constructor instead.
                    	ConstructorInfo constr = ty.GetConstructor(Type.EmptyTypes);
                    	module_builder = (ModuleBuilder)constr.Invoke(new object[]{});
                    }
                }
                catch(Exception ex)
                {
                	ModuleManager.ErrHandler.NotifyError("Failed to initialize module: " + de.Key, ex, 
                											ErrorLevel.Warning, ErrorLocation.Processing);
                	continue;
                }
                if (module_builder == null)
                {
                	ModuleManager.ErrHandler.NotifyError("Failed to initialize module: " + de.Key, ErrorLevel.Warning,
                															  ErrorLocation.Processing);
					continue;
                }
                // InitModule runs outside the try, so an exception from it is not caught here and
                // ends the loop.
                module_builder.InitModule();
            }
        }
        
        private void InstantiateCBUS()
        {
            // Type.GetType with a name lacking an assembly looks only in the calling assembly and
            // mscorlib.
            Type base_builder_type = Type.GetType("melvania.sc.InitModules.CBUSModuleBuilder");
            Hashtable module_builders = EnumerateProperSubclasses(base_builder_type);
        	object[] args;
    		// The second slot stays null here and is filled per description inside
    		// InstantiateByBuilders.
    		args = new object[2];            
            args[0] = Mapping;
            InstantiateByBuilders(module_builders, m_prvC.CBUSModuleDescriptions(), args);
        }
        
        /// <summary>
        /// Empty hook run after the CBUS modules; subclasses can build a deflection system here.
        /// </summary>
        protected virtual void InstantiateDeflectionSystem()
        {
        }
        
        protected void InstantiateAggregateFB(Hashtable prm)
        {
            Type base_builder_type = Type.GetType("melvania.sc.InitModules.FunctionalBlockBuilder");
            Hashtable fbblder = EnumerateProperSubclasses(base_builder_type);
        	FunctionalBlockBuilder builder = null;
       	 	foreach(DictionaryEntry de in prm)
       	 	{
       	 		IFBlock aim = (IFBlock)de.Value;
       	 		string name = de.Key.ToString();
       	 		// Configuration key K selects class K_Builder, for example HVCorrectionPC selects
       	 		// HVCorrectionPC_Builder; unknown keys are reported by aim.Name and skipped.
       	 		if(!fbblder.Contains(name + "_Builder"))
       	 		{
					ModuleManager.ErrHandler.NotifyError("Failed to initialize module: " + aim.Name, ErrorLevel.Warning, ErrorLocation.Processing);
					continue;
                }
                object[] args = new object[]{manager, aim};
       	 		// The constructor is looked up by the runtime types of the manager and the
       	 		// description; with no match, Invoke is called on null and throws, which is caught
       	 		// below.
       	 		Type[] types = new Type[]{manager.GetType(), aim.GetType() };
       	 		Type  impl = (Type)fbblder[name + "_Builder"];
       	 		args[1] = aim; 
                try
                {
        	 		builder = (FunctionalBlockBuilder)impl.GetConstructor(types).Invoke(args);
	            }
	            catch (Exception ex)
	            {
	            	ModuleManager.ErrHandler.NotifyError("Failed to initialize functional block: " + name, ex, 
																	ErrorLevel.Warning, ErrorLocation.Processing);
					continue;
	            }
	            
                if (builder == null)
                {
                	ModuleManager.ErrHandler.NotifyError("Failed to initialize functional block: " + aim.Name, 
                													ErrorLevel.Warning, ErrorLocation.Processing);
					continue;
                }
	            
                // Like InitModule above, InstantiateFB runs outside the try, so its exceptions
                // propagate out of InstantiateModules.
                builder.InstantiateFB();
       	 	} // end of foreach    		
        }	
	}
	
}
