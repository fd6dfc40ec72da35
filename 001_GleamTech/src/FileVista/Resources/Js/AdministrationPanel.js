// Placeholder: the client class of the administration panel component (AdministrationPanel), which no page shows.
