// A plain stand-in for Revit's API (Autodesk.Revit.DB.Transaction): only the members the add-in calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB;

/// <summary>
/// A change to a document. Changes are only allowed while one is started; committing keeps them, rolling back
/// (or disposing without committing) undoes them, last first. One transaction at a time per document.
/// </summary>
public class Transaction : IDisposable
{
    private readonly Document _document;
    private readonly List<Action> _undo = new();
    private TransactionStatus _status = TransactionStatus.Uninitialized;

    /// <summary>A transaction on <paramref name="document"/>, named <paramref name="name"/> in the undo list.</summary>
    public Transaction(Document document, string name)
    {
        _document = document ?? throw new ArgumentNullException(nameof(document));
        Name = name;
    }

    internal string Name { get; }

    /// <summary>Starts the transaction; a document that is linked, or already has one open, refuses.</summary>
    public TransactionStatus Start()
    {
        if (_status != TransactionStatus.Uninitialized)
        {
            throw new Autodesk.Revit.Exceptions.ApplicationException("The transaction has already been started.");
        }
        _document.Begin(this);
        _status = TransactionStatus.Started;
        return _status;
    }

    /// <summary>Keeps the changes made since <see cref="Start"/>.</summary>
    public TransactionStatus Commit()
    {
        EnsureOpen();
        _undo.Clear();
        _document.End(this);
        _status = TransactionStatus.Committed;
        return _status;
    }

    /// <summary>Undoes the changes made since <see cref="Start"/>, last first.</summary>
    public TransactionStatus RollBack()
    {
        EnsureOpen();
        for (var index = _undo.Count - 1; index >= 0; index--)
        {
            _undo[index]();
        }
        _undo.Clear();
        _document.End(this);
        _status = TransactionStatus.RolledBack;
        return _status;
    }

    /// <summary>Whether <see cref="Start"/> has been called.</summary>
    public bool HasStarted() => _status != TransactionStatus.Uninitialized;

    /// <summary>Whether the transaction was committed or rolled back.</summary>
    public bool HasEnded() => _status is TransactionStatus.Committed or TransactionStatus.RolledBack;

    /// <summary>Rolls back a transaction still open.</summary>
    public void Dispose()
    {
        if (_status == TransactionStatus.Started)
        {
            RollBack();
        }
    }

    /// <summary>Records how to undo a change made inside this transaction.</summary>
    internal void Record(Action undo) => _undo.Add(undo);

    private void EnsureOpen()
    {
        if (_status != TransactionStatus.Started)
        {
            throw new Autodesk.Revit.Exceptions.ApplicationException("The transaction is not open.");
        }
    }
}
