/*
 * Contracts for building compilable objects from rule items. A factory creates an object from a
 * type name and a rule item. A generator carries a type name and a factory, exposes an Object, and
 * raises events whose handlers receive the generator itself rather than the object.
 */
using System;
using System.Windows.Forms;

namespace BNFUP.Interfaces
{
    public interface ICompilableObject
    {
        string Text { get; set; }

        bool AddItem(ICompilableObject item);
        ICompilableObject Simplify();
        void Test(Form fmain);
    }

    public interface ICompilableObjectFactory
    {
        ICompilableObject Object { get; }

        void Init();
        ICompilableObject CreateObject(string ctype, IRuleItem item);
    }

    public delegate void ObjectCreatedHandler(ICompilableObjectGenerator item);

    public interface ICompilableObjectGenerator
    {
        event ObjectCreatedHandler OnCreateObject;
        event ObjectCreatedHandler OnCompleteObject;
        event ObjectCreatedHandler OnDiscardObject;

        string CompilableType { get; set; }
        ICompilableObjectFactory Factory { get; set; }
        ICompilableObject Object { get; }

        void UpdateObject(ICompilableObject obj);
    }


}
