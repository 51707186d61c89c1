// A stand-in for the licence server, which cannot be had here. Filled in by step 08.
return 0;
