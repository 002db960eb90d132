// Stand-in for the engine's save-system interfaces: objects that write and read their own save data, formatters for references, and the hooks the save system runs before a save and after a load.
using System;

namespace Sims3.SimIFace
{
    public interface IPersistable
    {
        void Read(FastStreamReader reader, IPersistReader persistReader);

        void Write(FastStreamWriter writer, IPersistWriter persistWriter);
    }

    public interface IPersistReader
    {
        object ReadReference();

        object ReadField(Type type);
    }

    public interface IPersistWriter
    {
        void WriteReference(object value);

        void WriteField(object value, Type type);
    }

    public interface IPersistFormatter
    {
        object Precreate(FastStreamReader reader, IPersistReader persistReader, Type type);

        void Read(ref object obj, FastStreamReader reader, IPersistReader persistReader, Type type);

        void Write(object obj, FastStreamWriter writer, IPersistWriter persistWriter);
    }

    public interface IPersistGroupMarshaler
    {
        object Read(FastStreamReader reader, IPersistReader persistReader);

        void Write(object obj, object objectGroup, FastStreamWriter writer, IPersistWriter persistWriter);
    }

    public interface IPersistGroupAffinity
    {
        object PersistGroup { get; }
    }

    public interface IPersistPostLoad
    {
        void PersistPostLoad();
    }

    public interface IPersistPreSave
    {
        void PersistPreSave();
    }

    public interface IHiddenInInventory
    {
    }

    public interface IMetaTagExporter
    {
        bool ExportMetaTags(IPropertyStreamWriter writer);
    }
}
