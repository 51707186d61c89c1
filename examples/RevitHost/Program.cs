// The example host that does Revit's part. Joined in step 11.
return 0;
