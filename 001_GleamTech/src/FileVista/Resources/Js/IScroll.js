// Placeholder: touch scrolling of the panes. The panes scroll natively (overflow: auto).
