/*
 * Declares the contracts for named parameter sets and their versioned, sectioned forms. IParams is
 * a string-keyed store of object values with typed getters and per-name subscriptions. IVParams
 * adds version data, checksums, subsections addressed by path, and named references. ISVParams
 * adds identity, history and merging. The Sync interfaces let other objects read from a set or
 * write to it.
 */
using System;
using System.Collections;

namespace melvania.lib.RSParm {

    /// <summary>
    /// Signature for handlers that IParams.Subscribe registers against a parameter name. It
    /// receives that name and the value as object.
    /// </summary>
    public delegate void RSParmEventHandler(string name, object val);

    /// <summary>
    /// Get and the indexer return values as object. Each typed getter has an overload whose extra
    /// argument has the same type as its result.
    /// </summary>
    public interface IParams : IEnumerable {
        string Name { get; set; }
        object Get(string name);
        bool Has(string name);
        int Count { get; }
        bool GetBool(string name);
        int GetInt(string name);
        double GetDouble(string name);
        string GetString(string name);
        string GetString(string name, string val);
        string GetStringValue(string name);
        bool GetBool(string name, bool v);
        int GetInt(string name, int v);
        double GetDouble(string name, double v);
        void Set(string name, object value);
        void Add(string name, object val);
        void Add(IParams pars);
        void Sub(IParams pars);
        void Remove(string name);
        void Update(IParams pParams, bool fAll);
        bool Changed { get; }
        void Subscribe(string name, RSParmEventHandler h);
        void UnSubscribe(string name, RSParmEventHandler h);
        string[] AllNames { get; }
        Array GetVector(string name);
        object this[string name] { get; set; }
    }

    public interface IReadParams {
        void SyncUp(IParams pars);
    }

    /// <summary>
    /// Because it adds SyncDown to IReadParams, an ISyncParams object supports both SyncUp and
    /// SyncDown over a plain IParams.
    /// </summary>
    public interface ISyncParams : IReadParams {
        void SyncDown(IParams pars);
    }

    public interface IRefSection {
        string Name { get; }
        string Path { get; }
    }

    /// <summary>
    /// Links a root set to its file path and to the section and history line of its last update.
    /// </summary>
    public interface IRootVParams {
        string FilePath { get; }
        IVParams LastUpdateSection { get; }
        HistoryLine LastUpdateLine { get; }
    }

    /// <summary>
    /// The typed getters here take a section name first, then the parameter name within that
    /// section's IParams.
    /// </summary>
    public interface ISParams : IEnumerable {
        bool GetBoolParam(string sect, string name);
        int GetIntParam(string sect, string name);
        double GetDoubleParam(string sect, string name);
        string GetStringParam(string sect, string name);
        IParams this[string sect] { get; }
        string[] AllSections { get; }
        void Add(ISParams spars);
        void Add(IParams pars);
        void Update(ISParams pParams, bool fAll);
        void Save(string fnm);
    }

    public interface IVersionParams {
        string FormatID { get; }
        string ID { get; }
        Guid Guid { get; }
        bool CheckVersion();
        bool CheckRVersion();
        string Description { get; }
    }

    /// <summary>
    /// Sections are reached by path string through GetSection, whose second overload adds a noerr
    /// flag. CheckSum and CheckRSum both return int.
    /// </summary>
    public interface IVParams : IParams, IEnumerable, IVersionParams {
        int CheckSum();
        bool HasSubsections { get; }
        ISubSections SubSections { get; }
        int CheckRSum();
        IVParams GetSection(string path);
        IVParams GetSection(string path, bool noerr);
        IVParams GetOrAddSection(string path);
        string Index { get; set; }
        string Key { get; }
        string[] RefNames { get; }
        IRefSection[] RefSections { get; }
        IRefSection RefSection(string name);
        void AddReference(string name, string to);
        void DeleteReference(string name);
        string[] GetPathList(bool rec);
        IVParams Root { get; }
        bool MatchParams(IParams prm, ArrayList mismatch, string p1, string p2);
        bool MatchRParams(IVParams prm, ArrayList mismatch, string p1, string p2);
        void NAdd(IVParams prm);
        void NAdd(string path, IVParams prm);
    }

    /// <summary>
    /// Identity can be set with or without an explicit Guid. History holds HistoryLine entries, the
    /// same type that IRootVParams reports for its last update.
    /// </summary>
    public interface ISVParams : IVParams, IParams, IEnumerable, IVersionParams {
        void SetIdentity(Guid guid, string hid, string comment);
        void SetIdentity(string hid, string comment);
        void AddHistory(string hid, string comment);
        HistoryLine[] History { get; }
        void SetDescription(string descr);
        void MergeParams(ISVParams prm, object sign, string comment);
        ISVParams ExtractSection(string path);
    }

    /// <summary>
    /// A subsection can be looked up by name alone or by name plus an index string. GetAllIndexes
    /// and CountIndexes report the indexes held under one name.
    /// </summary>
    public interface ISubSections : ICollection, IEnumerable {
        string[] AllSections { get; }
        IVParams this[string name] { get; }
        IVParams this[string name, string index] { get; }
        void Add(IParams prm);
        void NAdd(IVParams prm);
        void NAdd(string name, string index);
        void Remove(string sectName);
        void Update(ISubSections sect, bool fAll);
        EnumByIndex[] GetAllIndexes(string name);
        int CountIndexes(string name);
    }

    /// <summary>
    /// Covers both directions over IVParams in one interface. IVReadParams and IVSyncParams below
    /// split read-only and two-way access, as IReadParams and ISyncParams do for IParams.
    /// </summary>
    public interface ISyncParamsEx {
        void SyncDown(IVParams pars);
        void SyncUp(IVParams pars);
    }

    public interface IVGParams : IVersionParams, IEnumerable {
        IVSParams this[string grp] { get; }
        void Add(IVSParams spars);
        void Add(IVGParams gpars);
        void Update(IVGParams gpars, bool fAll);
        string[] AllNames { get; }
        void Save(string fnm);
    }

    public interface IVReadParams {
        void SyncUp(IVParams pars);
    }

    public interface IVSyncParams : IVReadParams {
        void SyncDown(IVParams pars);
    }
}
