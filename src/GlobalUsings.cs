// The files write these engine namespaces by their last name alone (RouteDestinations.X, CustomContent.X, SACS.X).
global using RouteDestinations = Sims3.SimIFace.RouteDestinations;
global using CustomContent = Sims3.SimIFace.CustomContent;
global using SACS = Sims3.SimIFace.SACS;
