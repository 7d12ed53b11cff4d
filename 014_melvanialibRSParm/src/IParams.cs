/*
 * Declares the contracts for a named set of parameters. It offers untyped lookups by name and
 * typed lookups, with overloads that take an extra value of the same type. It can add, subtract,
 * remove or update entries, and it has a Changed flag. Per-parameter subscriptions go through
 * RSParmEventHandler, which receives a name and a value. IReadParams and ISyncParamsEx declare
 * SyncUp and SyncDown methods for keeping an object in step with a parameter set.
 */
using System;
using System.Collections;

namespace melvania.lib.RSParm
{
	public delegate void RSParmEventHandler(string name, object val);
	public interface IParams: IEnumerable
	{
	//	===== Generic parameter access ====
		string		Name {get; set;}
		object		Get(string name);
		bool		Has(string name);
		int			Count { get; }

	//  ===== Parameter access by type =====
		bool		 GetBool(string name);
		int			 GetInt(string name);
		double		 GetDouble(string name);
		string		GetString(string name);
		string GetString(string name, string val);
		string		GetStringValue(string name);
		bool		GetBool(string name, bool v);
		int			GetInt(string name, int v);
		double		GetDouble(string name, double v);

	//	===== Manipulate parameter list ======
		void		Set(string name, object value);
		void		Add(string name, object val);
		void		Add(IParams pars);
		void		Sub(IParams pars);
		void		Remove(string name);
		void		Update(IParams pParams, bool fAll);
		bool		Changed { get;}

	//	===== Event handling metods ======
		void		Subscribe(string name, RSParmEventHandler h);
		void		UnSubscribe(string name, RSParmEventHandler h);

			//	Returns all parameter names
		string[]	AllNames { get;}

		// Returns an array of values;
		Array GetVector(string name);
		// comfortable methods
		// returns parameter value
		object this [string name] {get;set;}
	}
	public interface IReadParams
	{
		void SyncUp(IParams pars);
	}
	public interface ISyncParamsEx
	{
		void SyncDown(IVParams pars);
		void SyncUp(IVParams pars);
	}
}
