namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// The actions the tested-details library offers. Whether one is open for a record is decided
    /// by <see cref="LibraryActions"/>, which also lists them in the order every surface shows.
    /// </summary>
    public enum LibraryAction
    {
        /// <summary>Add a tested detail of the user's own.</summary>
        Add,

        /// <summary>Edit a record that is still a draft.</summary>
        Edit,

        /// <summary>Copy a record into a new draft.</summary>
        Duplicate,

        /// <summary>Mark a complete draft as awaiting a decision.</summary>
        SubmitForReview,

        /// <summary>Verify a record against its evidence.</summary>
        Approve,

        /// <summary>Turn down a record awaiting a decision.</summary>
        Reject,

        /// <summary>Carry a record that cannot be edited forward into a new draft.</summary>
        CreateRevision,

        /// <summary>Withdraw a decided record from matching.</summary>
        Archive,

        /// <summary>Delete an archived record for good.</summary>
        Remove,

        /// <summary>Open the documents a record cites.</summary>
        ViewEvidence,

        /// <summary>Read a library data pack into the library.</summary>
        Import,

        /// <summary>Write the listed records out as a list.</summary>
        Export,

        /// <summary>Write one record out as a data pack.</summary>
        ExportRecord
    }
}
